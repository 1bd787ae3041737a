using BraneDor;
using Xunit;

namespace Revit2GFC.Tests
{
    public class UnitConverterTests
    {
        [Fact]
        public void InternalFeetConvertToTheNamedUnit()
        {
            // configured lengths (e.g. the wall-width threshold) are millimetres
            Assert.Equal(304.8, UnitConverter.CovertFromAPI(1, UnitConverter.LengthUnit), 9);
            // a key that is no physical unit leaves the value alone
            Assert.Equal(2.5, UnitConverter.CovertFromAPI(2.5, BIMQDisplayUnit.General));
        }
    }
}
