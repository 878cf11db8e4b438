namespace ValheimPlaceholder { }
