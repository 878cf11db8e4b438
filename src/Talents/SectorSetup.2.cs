using Core;
using UnityEngine;
using Integration;

namespace Talents
{
    /// <summary>
    /// Registers the talent graph's sectors in the shared sector registry (Core.SectorRegistry)
    /// with their color, display order and localized name.
    /// </summary>
    public static class SectorSetup
    {
        /// <summary>
        /// Must be called only once: every call adds another LocalizationUpdated handler.
        /// </summary>
        public static void Register()
        {
            Color warrior   = new Color(0.78f, 0.55f, 0.20f); // gold/brown
            Color berserker = new Color(0.72f, 0.18f, 0.18f); // red
            Color valkyrie  = new Color(0.487f, 0.374f, 0.75f); // violet/blue
            Color hunter    = new Color(0.23f, 0.67f, 0.27f); // bright green
            Color warcaller = new Color(0.20f, 0.45f, 0.78f); // steel blue

            Color bulwark = new Color(0.569f, 0.313f, 0.138f); // brownish earth
            // Order fixes the display sequence: bulwark first, warrior second, and so on.
            SectorRegistry.Register("bulwark").Color(bulwark).Order(0);
            SectorRegistry.Register("warrior").Color(warrior).Order(1);
            SectorRegistry.Register("berserker").Color(berserker).Order(2);
            SectorRegistry.Register("valkyrie").Color(valkyrie).Order(3);
            SectorRegistry.Register("hunter").Color(hunter).Order(4);
            SectorRegistry.Register("warcaller").Color(warcaller).Order(5);

            // Names are re-resolved every time the language pack reloads, so a language switch
            // shows up immediately.
            ApplyLocalizedNames();
            JotunnLocalization.LocalizationUpdated += ApplyLocalizedNames;
        }

        private static void ApplyLocalizedNames()
        {
            // Names shown in the UI.
            SectorRegistry.Register("bulwark").Name(JotunnLocalization.T("tt_sector_bulwark"));
            SectorRegistry.Register("warrior").Name(JotunnLocalization.T("tt_sector_warrior"));
            SectorRegistry.Register("berserker").Name(JotunnLocalization.T("tt_sector_berserker"));
            SectorRegistry.Register("valkyrie").Name(JotunnLocalization.T("tt_sector_valkyrie"));
            SectorRegistry.Register("hunter").Name(JotunnLocalization.T("tt_sector_hunter"));
            SectorRegistry.Register("warcaller").Name(JotunnLocalization.T("tt_sector_warcaller"));
        }
    }
}
