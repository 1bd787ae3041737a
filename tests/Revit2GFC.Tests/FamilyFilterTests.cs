/*
 * Checks the family name that MultiVersionFunctions.FilterFamilyName gives to each element of an
 * inline model. The model text is written to a temporary file once and opened into one shared
 * Document. Each theory row looks an element up by id and compares the returned name with the
 * expected one. A separate fact covers the inputs that must come back as an empty string.
 */
using System.IO;
using Autodesk.Revit.DB;
using BraneDor;
using Xunit;

namespace Revit2GFC.Tests
{
    /// <summary>
    /// The family-name rules of 004's FamilyFilter, through MultiVersionFunctions.FilterFamilyName,
    /// on elements of a small model file.
    /// </summary>
    public class FamilyFilterTests
    {
        /// <summary>
        /// Types carry the class, category and family that the rules read, and elements point at a
        /// type by id or carry a category of their own. The single quotes keep the literal readable
        /// and are turned into double quotes before the file is written. Element 132 puts wall type
        /// 10 under the ceilings category, and element 180 has no class at all; both feed the
        /// empty-name cases.
        /// </summary>
        const string Model = @"<Model>
  <Type id='10' class='WallType' category='OST_Walls' family='基本墙' name='a' kind='Basic'/>
  <Type id='11' class='WallType' category='OST_Walls' family='幕墙' name='b' kind='Curtain'/>
  <Type id='12' class='WallType' category='OST_Walls' family='叠层墙' name='c' kind='Stacked'/>
  <Type id='13' class='RoofType' category='OST_Roofs' family='基本屋顶' name='d'><Layer width='200' core='1'/></Type>
  <Type id='14' class='RoofType' category='OST_Roofs' family='玻璃斜窗' name='e'/>
  <Type id='15' class='CeilingType' category='OST_Ceilings' family='复合天花板' name='f'><Layer width='20' core='1'/></Type>
  <Type id='16' class='CeilingType' category='OST_Ceilings' family='基本天花板' name='g'/>
  <Type id='17' class='ElementType' category='OST_DuctCurves' family='风管' name='h'/>
  <Type id='18' class='ElementType' category='OST_PipeCurves' family='管道类型' name='i'/>
  <Element id='100' class='Wall' type='10'/>
  <Element id='101' class='Wall' type='11'/>
  <Element id='102' class='Wall' type='12'/>
  <Element id='103' class='FaceWall' category='OST_Walls'/>
  <Element id='110' class='Floor' category='OST_Floors'/>
  <Element id='120' class='FootPrintRoof' type='13'/>
  <Element id='121' class='FootPrintRoof' type='13' curtainGrids='1'/>
  <Element id='122' class='RoofBase' type='14'/>
  <Element id='123' class='RoofBase' type='13'/>
  <Element id='130' class='Ceiling' type='15'/>
  <Element id='131' class='Ceiling' type='16'/>
  <Element id='132' class='Ceiling' type='10' category='OST_Ceilings'/>
  <Element id='140' class='Duct' type='17'><Line from='0,0,3000' to='4000,0,3000'/><Sweep d='300'/></Element>
  <Element id='141' class='Duct' type='17'><Line from='0,0,3000' to='4000,0,3000'/><Sweep w='400' h='200'/></Element>
  <Element id='150' class='Pipe' type='18'><Line from='0,0,2800' to='0,3000,2800'/><Sweep d='100'/></Element>
  <Element id='160' class='ContFooting' category='OST_StructuralFoundation'/>
  <Element id='170' class='Element' category='OST_Stairs'/>
  <Element id='171' class='Element' category='OST_Ramps'/>
  <Element id='172' class='Element' category='OST_RoofSoffit'/>
  <Element id='180' category='OST_MechanicalEquipment'/>
</Model>";

        /// <summary>
        /// This is static readonly, so the file is written and opened once, when the class is first
        /// used, and every theory row reads from this same Document.
        /// </summary>
        static readonly Document doc = Open();

        static Document Open()
        {
            // The GUID in the name gives each run its own file in the temp folder, so repeated or
            // parallel runs never write to one path.
            string path = Path.Combine(Path.GetTempPath(), "FamilyFilterTests-" + System.Guid.NewGuid().ToString("N") + ".model.xml");
            // The single quotes are swapped for double quotes here. File.WriteAllText with no
            // encoding writes UTF-8, which carries the Chinese family names unchanged.
            File.WriteAllText(path, Model.Replace('\'', '"'));
            return new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(path);
        }

        /// <summary>
        /// Some expected names differ from the type's family attribute. Element 102's type family
        /// is 叠层墙 but it expects 层叠墙. Element 121 shares type 13 with 120 but, having curtainGrids,
        /// expects 玻璃斜窗, the family of type 14. Ducts 140 and 141 share type 17 and differ only in
        /// their Sweep: d gives one name, w and h give the other. Elements with no type (103, 110,
        /// 160, 170 to 172) must be named from their class and category alone.
        /// </summary>
        [Theory]
        [InlineData(100, "基本墙")]
        [InlineData(101, "幕墙")]
        [InlineData(102, "层叠墙")]
        [InlineData(103, "面墙")]
        [InlineData(110, "楼板")]
        [InlineData(120, "基本屋顶")]
        [InlineData(121, "玻璃斜窗")]
        [InlineData(122, "玻璃斜窗")]
        [InlineData(123, "基本屋顶")]
        [InlineData(130, "复合天花板")]
        [InlineData(131, "基本天花板")]
        [InlineData(140, "圆形风管")]
        [InlineData(141, "矩形风管")]
        [InlineData(150, "管道")]
        [InlineData(160, "条形基础")]
        [InlineData(170, "楼梯")]
        [InlineData(171, "坡道")]
        [InlineData(172, "屋檐底板")]
        public void EachRuleNamesItsElements(int id, string expected)
        {
            // The int id is wrapped in an ElementId for lookup, and the returned name must match
            // the expected string exactly.
            Assert.Equal(expected, MultiVersionFunctions.FilterFamilyName(doc.GetElement(new ElementId(id))));
        }

        [Fact]
        public void UnclaimedElementsGetNoName()
        {
            // A ceiling whose type is not a ceiling type, an element no filter knows, and no element.
            Assert.Equal("", MultiVersionFunctions.FilterFamilyName(doc.GetElement(new ElementId(132))));
            // Element 180 has only a category, with no class and no type.
            Assert.Equal("", MultiVersionFunctions.FilterFamilyName(doc.GetElement(new ElementId(180))));
            // A null element goes straight in, and the expected result is an empty string rather
            // than an exception.
            Assert.Equal("", MultiVersionFunctions.FilterFamilyName(null));
        }
    }
}
