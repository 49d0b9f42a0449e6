using System;
using System.Globalization;
using SelriRix.ApplicationService.Share.Settings;

namespace SelriRix.ApplicationService.Share.Utils
{
    /// <summary>
    /// Turns kilograms of CO2 into everyday equivalents. Each factor is the kg of CO2 of one unit
    /// (litre, tonne, car-year), read from its setting, or the usual published figure when the
    /// setting is missing.
    /// </summary>
    public class EnergyConversion
    {
        private readonly decimal _petrolLitre;
        private readonly decimal _coalTonne;
        private readonly decimal _woodPelletsTonne;
        private readonly decimal _lpgLitre;
        private readonly decimal _carYear;

        public EnergyConversion(SettingManager settingManager)
        {
            _petrolLitre = GetFactor(settingManager, "PetrolkgCO2PerLitre", 2.31M);
            _coalTonne = GetFactor(settingManager, "CoalkgCO2PerTonne", 2420M);
            _woodPelletsTonne = GetFactor(settingManager, "WoodPelletskgCO2PerTonne", 1700M);
            _lpgLitre = GetFactor(settingManager, "LPGkgCO2PerLitre", 1.51M);
            _carYear = GetFactor(settingManager, "CarkgCO2PerYear", 4600M);
        }

        private static decimal GetFactor(SettingManager settingManager, string key, decimal defaultFactor)
        {
            Setting setting = settingManager == null ? null : settingManager[key];
            return setting == null ? defaultFactor : Convert.ToDecimal(setting.Value, CultureInfo.InvariantCulture);
        }

        public decimal GetPetrolLitres(decimal co2)
        {
            return co2 / _petrolLitre;
        }

        public decimal GetCoalTonnes(decimal co2)
        {
            return co2 / _coalTonne;
        }

        public decimal GetWoodPelletesTonnes(decimal co2)
        {
            return co2 / _woodPelletsTonne;
        }

        public decimal GetLPGLitres(decimal co2)
        {
            return co2 / _lpgLitre;
        }

        /// <summary>
        /// Cars off the road for a year.
        /// </summary>
        public decimal GetCars(decimal co2)
        {
            return co2 / _carYear;
        }
    }
}
