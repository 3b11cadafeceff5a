namespace ScalesView
{
    /// <summary>
    /// One tile's scale: the connection the search found, then the name, serial number and
    /// interface that the tile's worker reads from the scale. Locked while the worker writes it.
    /// </summary>
    public class ScaleInfo
    {
        public string SN = "";
        public string Connection = "";
        public int ComBoude = 4800;
        public string SName = "";
        public string SInterface = "";
        public ScaleData.Protocols ScaleProtokol = ScaleData.Protocols.NoProtokol;
        public KeyConfig mKey;

        public ScaleInfo(KeyConfig _key)
        {
            mKey = _key;
        }

        /// <summary>
        /// Copies a search result. An entry that never answered as a scale is refused with false.
        /// </summary>
        public bool LoadFromTCPSearch(ScaleData _sd)
        {
            if (!_sd.IsScale)
                return false;
            SN = _sd.SN;
            Connection = _sd.Connection;
            ComBoude = (int)_sd.Boude;
            ScaleProtokol = _sd.Protokol;
            return true;
        }
    }
}
