/*
 * Registers seven sectors, each with a color and a display order, then sets their localized names
 * now and again each time the talent localization raises its update event. ApplyLocalizedNames
 * calls Register with the same ids to set only the name.
 */
using Core;
using UnityEngine;

namespace Talents;

// Registers the seven sectors: color, order and localized name.
public static class SectorSetup
{
    public static void Register()
    {
        // Names localize through the talent localization lookup and are refreshed on a language
        // switch.
        SectorRegistry.Register("bulwark").Color(new Color(0.16f, 0.52f, 0.78f)).Order(0);
        SectorRegistry.Register("warrior").Color(new Color(0.85f, 0.47f, 0.12f)).Order(1);
        SectorRegistry.Register("berserker").Color(new Color(0.78f, 0.13f, 0.15f)).Order(2);
        SectorRegistry.Register("valkyrie").Color(new Color(0.50f, 0.24f, 0.85f)).Order(3);
        SectorRegistry.Register("hunter").Color(new Color(0.20f, 0.66f, 0.22f)).Order(4);
        SectorRegistry.Register("cultist").Color(new Color(0.72f, 0.15f, 0.45f)).Order(5);
        SectorRegistry.Register("warcaller").Color(new Color(0.82f, 0.74f, 0.16f)).Order(6);

        // Names are set now as well, because the subscription below only covers later language
        // changes.
        ApplyLocalizedNames();
        Integration.TalentLocalization.LocalizationUpdated += ApplyLocalizedNames;
    }

    private static void ApplyLocalizedNames()
    {
        // Each key is "tt_sector_" plus the sector id, so a new sector needs a line here as well
        // as above.
        SectorRegistry.Register("bulwark").Name(Integration.TalentLocalization.T("tt_sector_bulwark"));
        SectorRegistry.Register("warrior").Name(Integration.TalentLocalization.T("tt_sector_warrior"));
        SectorRegistry.Register("berserker").Name(Integration.TalentLocalization.T("tt_sector_berserker"));
        SectorRegistry.Register("valkyrie").Name(Integration.TalentLocalization.T("tt_sector_valkyrie"));
        SectorRegistry.Register("hunter").Name(Integration.TalentLocalization.T("tt_sector_hunter"));
        SectorRegistry.Register("cultist").Name(Integration.TalentLocalization.T("tt_sector_cultist"));
        SectorRegistry.Register("warcaller").Name(Integration.TalentLocalization.T("tt_sector_warcaller"));
    }
}
