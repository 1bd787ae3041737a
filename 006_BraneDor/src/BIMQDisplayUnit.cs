/*
 * Supplies a fixed catalogue of unit identifiers as string constants, held in one static class so
 * callers can name a unit through a compiler-checked field instead of typing a literal. Almost
 * every value comes from nameof, so its text equals the field's own identifier. The five Rise
 * entries instead hold hand-written literals that differ from their field names. The class has no
 * state and no methods, so there is no call order to respect, and callers only read the constants.
 */
namespace BraneDor
{
    /// <summary>
    /// A static class cannot be instantiated or inherited, and const fields are implicitly static.
    /// Their values are compile-time constants, so they can appear in switch case labels and
    /// attribute arguments. Because a const is copied into each assembly that uses it, another
    /// assembly sees a changed value here only after it is rebuilt.
    /// </summary>
    public static class BIMQDisplayUnit
    {
        /// <summary>
        /// nameof(Acres) is evaluated at compile time to the plain text "Acres". A rename
        /// refactoring of the field therefore changes the stored value as well, and any code
        /// comparing against the old text would stop matching.
        /// </summary>
        public const string Acres = nameof(Acres);
        public const string Amperes = nameof(Amperes);
        public const string Atmospheres = nameof(Atmospheres);
        public const string Bars = nameof(Bars);
        public const string BritishThermalUnits = nameof(BritishThermalUnits);
        /// <summary>
        /// For compound names the value is the whole identifier, unchanged. For example, this one
        /// is "BritishThermalUnitsPerDegreeFahrenheit", with no separators, spaces or abbreviations
        /// added.
        /// </summary>
        public const string BritishThermalUnitsPerDegreeFahrenheit = nameof(BritishThermalUnitsPerDegreeFahrenheit);
        public const string BritishThermalUnitsPerHour = nameof(BritishThermalUnitsPerHour);
        public const string BritishThermalUnitsPerHourCubicFoot = nameof(BritishThermalUnitsPerHourCubicFoot);
        public const string BritishThermalUnitsPerHourFootDegreeFahrenheit = nameof(BritishThermalUnitsPerHourFootDegreeFahrenheit);
        public const string BritishThermalUnitsPerHourSquareFoot = nameof(BritishThermalUnitsPerHourSquareFoot);
        /// <summary>
        /// The declaration is wrapped onto a second line only for width. nameof still yields the
        /// full identifier "BritishThermalUnitsPerHourSquareFootDegreeFahrenheit" as one string.
        /// </summary>
        public const string BritishThermalUnitsPerHourSquareFootDegreeFahrenheit =
            nameof(BritishThermalUnitsPerHourSquareFootDegreeFahrenheit);
        public const string BritishThermalUnitsPerPound = nameof(BritishThermalUnitsPerPound);
        public const string BritishThermalUnitsPerPoundDegreeFahrenheit = nameof(BritishThermalUnitsPerPoundDegreeFahrenheit);
        public const string BritishThermalUnitsPerSecond = nameof(BritishThermalUnitsPerSecond);
        public const string Calories = nameof(Calories);
        public const string CaloriesPerSecond = nameof(CaloriesPerSecond);
        public const string Candelas = nameof(Candelas);
        public const string CandelasPerSquareMeter = nameof(CandelasPerSquareMeter);
        public const string CandlePower = nameof(CandlePower);
        public const string Celsius = nameof(Celsius);
        /// <summary>
        /// CelsiusInterval is a separate value from Celsius. An exact comparison of
        /// "CelsiusInterval" with Celsius fails. A StartsWith(Celsius) test, however, matches both,
        /// so prefix checks cannot tell these two apart.
        /// </summary>
        public const string CelsiusInterval = nameof(CelsiusInterval);
        public const string Centimeters = nameof(Centimeters);
        public const string CentimetersPerMinute = nameof(CentimetersPerMinute);
        public const string CentimetersToTheFourthPower = nameof(CentimetersToTheFourthPower);
        public const string CentimetersToTheSixthPower = nameof(CentimetersToTheSixthPower);
        public const string Centipoises = nameof(Centipoises);
        public const string CubicCentimeters = nameof(CubicCentimeters);
        public const string CubicFeet = nameof(CubicFeet);
        public const string CubicFeetPerKip = nameof(CubicFeetPerKip);
        public const string CubicFeetPerMinute = nameof(CubicFeetPerMinute);
        public const string CubicFeetPerMinuteCubicFoot = nameof(CubicFeetPerMinuteCubicFoot);
        public const string CubicFeetPerMinuteSquareFoot = nameof(CubicFeetPerMinuteSquareFoot);
        public const string CubicFeetPerMinuteTonOfRefrigeration = nameof(CubicFeetPerMinuteTonOfRefrigeration);
        public const string CubicInches = nameof(CubicInches);
        public const string CubicMeters = nameof(CubicMeters);
        public const string CubicMetersPerHour = nameof(CubicMetersPerHour);
        public const string CubicMetersPerKilonewton = nameof(CubicMetersPerKilonewton);
        public const string CubicMetersPerSecond = nameof(CubicMetersPerSecond);
        public const string CubicMillimeters = nameof(CubicMillimeters);
        public const string CubicYards = nameof(CubicYards);
        /// <summary>
        /// Currency and Custom hold ordinary text like the other entries, "Currency" and "Custom".
        /// Nothing here gives them special behaviour.
        /// </summary>
        public const string Currency = nameof(Currency);
        public const string Custom = nameof(Custom);
        public const string CyclesPerSecond = nameof(CyclesPerSecond);
        public const string Decimeters = nameof(Decimeters);
        public const string Degrees = nameof(Degrees);
        public const string DegreesMinutes = nameof(DegreesMinutes);
        public const string DekanewtonMeters = nameof(DekanewtonMeters);
        public const string DekanewtonMetersPerMeter = nameof(DekanewtonMetersPerMeter);
        public const string Dekanewtons = nameof(Dekanewtons);
        public const string DekanewtonsPerMeter = nameof(DekanewtonsPerMeter);
        public const string DekanewtonsPerSquareMeter = nameof(DekanewtonsPerSquareMeter);
        public const string Fahrenheit = nameof(Fahrenheit);
        public const string FahrenheitInterval = nameof(FahrenheitInterval);
        /// <summary>
        /// "Feet" is a prefix of many other values, such as "FeetFractionalInches", "FeetOfWater"
        /// and "FeetPerKip". Only an exact comparison picks out this entry alone.
        /// </summary>
        public const string Feet = nameof(Feet);
        public const string FeetFractionalInches = nameof(FeetFractionalInches);
        public const string FeetOfWater = nameof(FeetOfWater);
        /// <summary>
        /// Identifiers may contain digits after the first character, so the value here is exactly
        /// "FeetOfWaterPer100FT", including the uppercase FT. A case-sensitive comparison must use
        /// that same casing.
        /// </summary>
        public const string FeetOfWaterPer100FT = nameof(FeetOfWaterPer100FT);
        public const string FeetPerKip = nameof(FeetPerKip);
        public const string FeetPerMinute = nameof(FeetPerMinute);
        public const string FeetPerSecond = nameof(FeetPerSecond);
        public const string FeetPerSecondSquared = nameof(FeetPerSecondSquared);
        public const string FeetToTheFourthPower = nameof(FeetToTheFourthPower);
        public const string FeetToTheSixthPower = nameof(FeetToTheSixthPower);
        public const string Fixed = nameof(Fixed);
        public const string Footcandles = nameof(Footcandles);
        public const string Footlamberts = nameof(Footlamberts);
        public const string FractionalInches = nameof(FractionalInches);
        public const string General = nameof(General);
        public const string Gradians = nameof(Gradians);
        public const string GrainsPerHourSquareFootInchMercury = nameof(GrainsPerHourSquareFootInchMercury);
        public const string Hectares = nameof(Hectares);
        public const string Hertz = nameof(Hertz);
        public const string Horsepower = nameof(Horsepower);
        public const string Hours = nameof(Hours);
        public const string HourSquareFootDegreesFahrenheitPerBritishThermalUnit =
            nameof(HourSquareFootDegreesFahrenheitPerBritishThermalUnit);
        public const string Inches = nameof(Inches);
        public const string InchesOfMercury = nameof(InchesOfMercury);
        public const string InchesOfWater = nameof(InchesOfWater);
        public const string InchesOfWaterPer100FT = nameof(InchesOfWaterPer100FT);
        public const string InchesPerSecondSquared = nameof(InchesPerSecondSquared);
        public const string InchesToTheFourthPower = nameof(InchesToTheFourthPower);
        public const string InchesToTheSixthPower = nameof(InchesToTheSixthPower);
        public const string InverseDegreesCelsius = nameof(InverseDegreesCelsius);
        public const string InverseDegreesFahrenheit = nameof(InverseDegreesFahrenheit);
        public const string InverseKilonewtons = nameof(InverseKilonewtons);
        public const string InverseKips = nameof(InverseKips);
        public const string Joules = nameof(Joules);
        public const string JoulesPerGram = nameof(JoulesPerGram);
        public const string JoulesPerGramDegreeCelsius = nameof(JoulesPerGramDegreeCelsius);
        public const string JoulesPerKelvin = nameof(JoulesPerKelvin);
        public const string JoulesPerKilogramDegreeCelsius = nameof(JoulesPerKilogramDegreeCelsius);
        /// <summary>
        /// Kelvin and KelvinInterval follow the same pattern as the Celsius pair. Their values are
        /// "Kelvin" and "KelvinInterval", distinct strings where the first is a prefix of the
        /// second.
        /// </summary>
        public const string Kelvin = nameof(Kelvin);
        public const string KelvinInterval = nameof(KelvinInterval);
        public const string Kiloamperes = nameof(Kiloamperes);
        public const string Kilocalories = nameof(Kilocalories);
        public const string KilocaloriesPerSecond = nameof(KilocaloriesPerSecond);
        public const string KilogramForceMeters = nameof(KilogramForceMeters);
        public const string KilogramForceMetersPerMeter = nameof(KilogramForceMetersPerMeter);
        public const string Kilograms = nameof(Kilograms);
        public const string KilogramsForce = nameof(KilogramsForce);
        public const string KilogramsForcePerMeter = nameof(KilogramsForcePerMeter);
        public const string KilogramsForcePerSquareMeter = nameof(KilogramsForcePerSquareMeter);
        public const string KilogramsPerCubicMeter = nameof(KilogramsPerCubicMeter);
        public const string KilogramsPerMeter = nameof(KilogramsPerMeter);
        public const string KilogramsPerSquareMeter = nameof(KilogramsPerSquareMeter);
        public const string Kilojoules = nameof(Kilojoules);
        public const string KilojoulesPerKelvin = nameof(KilojoulesPerKelvin);
        public const string KilometersPerHour = nameof(KilometersPerHour);
        public const string KilometersPerSecondSquared = nameof(KilometersPerSecondSquared);
        public const string KilonewtonMeters = nameof(KilonewtonMeters);
        public const string KilonewtonMetersPerDegree = nameof(KilonewtonMetersPerDegree);
        public const string KilonewtonMetersPerDegreePerMeter = nameof(KilonewtonMetersPerDegreePerMeter);
        public const string KilonewtonMetersPerMeter = nameof(KilonewtonMetersPerMeter);
        public const string Kilonewtons = nameof(Kilonewtons);
        public const string KilonewtonsPerCubicMeter = nameof(KilonewtonsPerCubicMeter);
        public const string KilonewtonsPerMeter = nameof(KilonewtonsPerMeter);
        public const string KilonewtonsPerSquareCentimeter = nameof(KilonewtonsPerSquareCentimeter);
        public const string KilonewtonsPerSquareMeter = nameof(KilonewtonsPerSquareMeter);
        public const string KilonewtonsPerSquareMillimeter = nameof(KilonewtonsPerSquareMillimeter);
        public const string Kilopascals = nameof(Kilopascals);
        public const string KilovoltAmperes = nameof(KilovoltAmperes);
        public const string Kilovolts = nameof(Kilovolts);
        public const string KilowattHours = nameof(KilowattHours);
        public const string Kilowatts = nameof(Kilowatts);
        public const string KipFeet = nameof(KipFeet);
        public const string KipFeetPerDegree = nameof(KipFeetPerDegree);
        public const string KipFeetPerDegreePerFoot = nameof(KipFeetPerDegreePerFoot);
        public const string KipFeetPerFoot = nameof(KipFeetPerFoot);
        public const string Kips = nameof(Kips);
        public const string KipsPerCubicFoot = nameof(KipsPerCubicFoot);
        public const string KipsPerCubicInch = nameof(KipsPerCubicInch);
        public const string KipsPerFoot = nameof(KipsPerFoot);
        public const string KipsPerInch = nameof(KipsPerInch);
        public const string KipsPerSquareFoot = nameof(KipsPerSquareFoot);
        public const string KipsPerSquareInch = nameof(KipsPerSquareInch);
        public const string Liters = nameof(Liters);
        public const string LitersPerMinute = nameof(LitersPerMinute);
        public const string LitersPerSecond = nameof(LitersPerSecond);
        public const string LitersPerSecondCubicMeter = nameof(LitersPerSecondCubicMeter);
        public const string LitersPerSecondKilowatt = nameof(LitersPerSecondKilowatt);
        public const string LitersPerSecondSquareMeter = nameof(LitersPerSecondSquareMeter);
        public const string Lumens = nameof(Lumens);
        public const string LumensPerWatt = nameof(LumensPerWatt);
        public const string Lux = nameof(Lux);
        public const string MeganewtonMeters = nameof(MeganewtonMeters);
        public const string MeganewtonMetersPerMeter = nameof(MeganewtonMetersPerMeter);
        public const string Meganewtons = nameof(Meganewtons);
        public const string MeganewtonsPerMeter = nameof(MeganewtonsPerMeter);
        public const string MeganewtonsPerSquareMeter = nameof(MeganewtonsPerSquareMeter);
        public const string Megapascals = nameof(Megapascals);
        public const string Meters = nameof(Meters);
        public const string MetersCentimeters = nameof(MetersCentimeters);
        public const string MetersPerKilonewton = nameof(MetersPerKilonewton);
        public const string MetersPerSecond = nameof(MetersPerSecond);
        public const string MetersPerSecondSquared = nameof(MetersPerSecondSquared);
        public const string MetersToTheFourthPower = nameof(MetersToTheFourthPower);
        public const string MetersToTheSixthPower = nameof(MetersToTheSixthPower);
        public const string MicroinchesPerInchDegreeFahrenheit = nameof(MicroinchesPerInchDegreeFahrenheit);
        public const string MicrometersPerMeterDegreeCelsius = nameof(MicrometersPerMeterDegreeCelsius);
        public const string MilesPerHour = nameof(MilesPerHour);
        public const string MilesPerSecondSquared = nameof(MilesPerSecondSquared);
        public const string Milliamperes = nameof(Milliamperes);
        public const string Millimeters = nameof(Millimeters);
        public const string MillimetersOfMercury = nameof(MillimetersOfMercury);
        public const string MillimetersToTheFourthPower = nameof(MillimetersToTheFourthPower);
        public const string MillimetersToTheSixthPower = nameof(MillimetersToTheSixthPower);
        public const string Milliseconds = nameof(Milliseconds);
        public const string Millivolts = nameof(Millivolts);
        public const string Minutes = nameof(Minutes);
        public const string NanogramsPerPascalSecondSquareMeter = nameof(NanogramsPerPascalSecondSquareMeter);
        public const string NewtonMeters = nameof(NewtonMeters);
        public const string NewtonMetersPerMeter = nameof(NewtonMetersPerMeter);
        public const string Newtons = nameof(Newtons);
        public const string NewtonsPerMeter = nameof(NewtonsPerMeter);
        public const string NewtonsPerSquareMeter = nameof(NewtonsPerSquareMeter);
        public const string NewtonsPerSquareMillimeter = nameof(NewtonsPerSquareMillimeter);
        public const string OhmMeters = nameof(OhmMeters);
        /// <summary>
        /// OneToRatio stores the text "OneToRatio". The word order in the value is kept exactly as
        /// in the identifier, unlike RatioTo10 and RatioTo12 further down.
        /// </summary>
        public const string OneToRatio = nameof(OneToRatio);
        public const string Pascals = nameof(Pascals);
        public const string PascalSeconds = nameof(PascalSeconds);
        public const string PascalsPerMeter = nameof(PascalsPerMeter);
        /// <summary>
        /// Percentage and PerMille are two independent string values, "Percentage" and "PerMille".
        /// Neither is derived from the other.
        /// </summary>
        public const string Percentage = nameof(Percentage);
        public const string PerMille = nameof(PerMille);
        public const string PoundForceFeet = nameof(PoundForceFeet);
        public const string PoundForceFeetPerFoot = nameof(PoundForceFeetPerFoot);
        public const string PoundsForce = nameof(PoundsForce);
        public const string PoundsForcePerCubicFoot = nameof(PoundsForcePerCubicFoot);
        public const string PoundsForcePerFoot = nameof(PoundsForcePerFoot);
        public const string PoundsForcePerSquareFoot = nameof(PoundsForcePerSquareFoot);
        public const string PoundsForcePerSquareInch = nameof(PoundsForcePerSquareInch);
        public const string PoundsMass = nameof(PoundsMass);
        public const string PoundsMassPerCubicFoot = nameof(PoundsMassPerCubicFoot);
        public const string PoundsMassPerCubicInch = nameof(PoundsMassPerCubicInch);
        public const string PoundsMassPerFoot = nameof(PoundsMassPerFoot);
        public const string PoundsMassPerFootHour = nameof(PoundsMassPerFootHour);
        public const string PoundsMassPerFootSecond = nameof(PoundsMassPerFootSecond);
        public const string PoundsMassPerSquareFoot = nameof(PoundsMassPerSquareFoot);
        public const string Radians = nameof(Radians);
        public const string RadiansPerSecond = nameof(RadiansPerSecond);
        public const string Rankine = nameof(Rankine);
        public const string RankineInterval = nameof(RankineInterval);
        /// <summary>
        /// The digits are part of the value, so RatioTo10 is "RatioTo10" and RatioTo12 is
        /// "RatioTo12". These two differ only in their last character.
        /// </summary>
        public const string RatioTo10 = nameof(RatioTo10);
        public const string RatioTo12 = nameof(RatioTo12);
        /// <summary>
        /// This is the first of the five entries whose value is a literal rather than nameof. The
        /// field RiseOver10Feet holds "RiseDividedBy10Feet", so renaming the field leaves the
        /// stored text unchanged. Searching for the field name will not find the value text. No two
        /// constants share a value: nameof values are distinct because identifiers are, and none of
        /// these literals equals any field name.
        /// </summary>
        public const string RiseOver10Feet = "RiseDividedBy10Feet";
        /// <summary>
        /// The field name and the value both contain 120 here, but the wording differs: RiseOver
        /// versus "RiseDividedBy".
        /// </summary>
        public const string RiseOver120Inches = "RiseDividedBy120Inches";
        /// <summary>
        /// The value "RiseDividedBy1Foot" contains a digit that the field name RiseOverFoot does
        /// not. Code built from the name alone would therefore not reproduce this text.
        /// </summary>
        public const string RiseOverFoot = "RiseDividedBy1Foot";
        /// <summary>
        /// RiseOverInches likewise holds "RiseDividedBy12Inches", with a 12 that is absent from the
        /// identifier.
        /// </summary>
        public const string RiseOverInches = "RiseDividedBy12Inches";
        /// <summary>
        /// The field name uses the short form MMS, while the value spells out
        /// "RiseDividedBy1000Millimeters". The two cannot be derived from each other.
        /// </summary>
        public const string RiseOverMMS = "RiseDividedBy1000Millimeters";
        /// <summary>
        /// From here on, values go back to nameof, so each field's text again equals its
        /// identifier.
        /// </summary>
        public const string Seconds = nameof(Seconds);
        public const string SlopeDegrees = nameof(SlopeDegrees);
        public const string SquareCentimeters = nameof(SquareCentimeters);
        public const string SquareCentimetersPerMeter = nameof(SquareCentimetersPerMeter);
        public const string SquareFeet = nameof(SquareFeet);
        public const string SquareFeetPer1000BritishThermalUnitsPerHour = nameof(SquareFeetPer1000BritishThermalUnitsPerHour);
        public const string SquareFeetPerFoot = nameof(SquareFeetPerFoot);
        public const string SquareFeetPerKip = nameof(SquareFeetPerKip);
        public const string SquareFeetPerTonOfRefrigeration = nameof(SquareFeetPerTonOfRefrigeration);
        public const string SquareInches = nameof(SquareInches);
        public const string SquareInchesPerFoot = nameof(SquareInchesPerFoot);
        public const string SquareMeterKelvinsPerWatt = nameof(SquareMeterKelvinsPerWatt);
        public const string SquareMeters = nameof(SquareMeters);
        public const string SquareMetersPerKilonewton = nameof(SquareMetersPerKilonewton);
        public const string SquareMetersPerKilowatt = nameof(SquareMetersPerKilowatt);
        public const string SquareMetersPerMeter = nameof(SquareMetersPerMeter);
        public const string SquareMillimeters = nameof(SquareMillimeters);
        public const string SquareMillimetersPerMeter = nameof(SquareMillimetersPerMeter);
        /// <summary>
        /// StationingFeet and StationingMeters are distinct from Feet and Meters. Their values,
        /// "StationingFeet" and "StationingMeters", do not start with the plain unit name, so a
        /// prefix test on "Feet" does not match them.
        /// </summary>
        public const string StationingFeet = nameof(StationingFeet);
        public const string StationingMeters = nameof(StationingMeters);
        public const string Therms = nameof(Therms);
        public const string TonneForceMeters = nameof(TonneForceMeters);
        public const string TonneForceMetersPerMeter = nameof(TonneForceMetersPerMeter);
        public const string Tonnes = nameof(Tonnes);
        public const string TonnesForce = nameof(TonnesForce);
        public const string TonnesForcePerMeter = nameof(TonnesForcePerMeter);
        public const string TonnesForcePerSquareMeter = nameof(TonnesForcePerSquareMeter);
        public const string TonsOfRefrigeration = nameof(TonsOfRefrigeration);
        /// <summary>
        /// Undefined holds the non-empty text "Undefined", not null or an empty string. A null or
        /// empty check therefore treats it as a present value.
        /// </summary>
        public const string Undefined = nameof(Undefined);
        public const string UsGallons = nameof(UsGallons);
        public const string UsGallonsPerHour = nameof(UsGallonsPerHour);
        public const string UsGallonsPerMinute = nameof(UsGallonsPerMinute);
        /// <summary>
        /// UsSurveyFeet is a separate value, "UsSurveyFeet". Because it does not start with "Feet",
        /// a prefix test on Feet skips it, though a test for text ending in "Feet" would match it.
        /// </summary>
        public const string UsSurveyFeet = nameof(UsSurveyFeet);
        public const string UsTonnesForce = nameof(UsTonnesForce);
        /// <summary>
        /// UsTonnesForce and UsTonnesMass share the prefix "UsTonnes" and differ only in their last
        /// word. A comparison must cover the full text to separate them.
        /// </summary>
        public const string UsTonnesMass = nameof(UsTonnesMass);
        public const string VoltAmperes = nameof(VoltAmperes);
        public const string Volts = nameof(Volts);
        public const string Watts = nameof(Watts);
        public const string WattsPerCubicFoot = nameof(WattsPerCubicFoot);
        public const string WattsPerCubicMeter = nameof(WattsPerCubicMeter);
        public const string WattsPerMeterKelvin = nameof(WattsPerMeterKelvin);
        public const string WattsPerSquareFoot = nameof(WattsPerSquareFoot);
        public const string WattsPerSquareMeter = nameof(WattsPerSquareMeter);
        /// <summary>
        /// This last entry's value, "WattsPerSquareMeterKelvin", begins with the whole value of
        /// WattsPerSquareMeter. The same prefix overlap noted for Celsius therefore applies here.
        /// </summary>
        public const string WattsPerSquareMeterKelvin = nameof(WattsPerSquareMeterKelvin);
    }
}
