namespace UI
{
    /// <summary>Where the builds panel's gamepad cursor is: on the list, or inside a row's button block.</summary>
    internal enum BuildsListLevel { List, Buttons }
}
