/*
 * Extension helpers that reset a ZDO int or float to 0, taking either the key string or its stable
 * hash.
 */
namespace Core
{
    public static class ZdoValues
    {
        public static void ClearInt(this ZDO zdo, string key) => zdo.ClearInt(key.GetStableHashCode());

        public static void ClearInt(this ZDO zdo, int hash)
        {
            // Writes only when the key exists and is nonzero, so a key that is already clear
            // causes no ZDO write.
            if (zdo.GetInt(hash, out int value) && value != default(int))
                zdo.Set(hash, default(int), false);
        }

        public static void ClearFloat(this ZDO zdo, string key) => zdo.ClearFloat(key.GetStableHashCode());

        public static void ClearFloat(this ZDO zdo, int hash)
        {
            if (zdo.GetFloat(hash, out float value) && value != default(float))
                zdo.Set(hash, default(float));
        }
    }
}
