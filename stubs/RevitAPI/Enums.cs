// Stand-in for Revit's API (the host program, not available here): the enumerations the add-in
// names. Holds only called values; BuiltInCategory carries Revit's real category ids.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011, OST_Windows = -2000014, OST_Doors = -2000023, OST_Floors = -2000032,
        OST_Roofs = -2000035, OST_Ceilings = -2000038, OST_Lines = -2000051, OST_Furniture = -2000080,
        OST_Columns = -2000100, OST_Stairs = -2000120, OST_StairsRailing = -2000126,
        OST_GenericModel = -2000151, OST_Rooms = -2000160, OST_CurtainWallPanels = -2000170,
        OST_CurtainWallMullions = -2000171, OST_Ramps = -2000180, OST_Grids = -2000220,
        OST_Levels = -2000240, OST_Views = -2000279, OST_CurtaSystem = -2000340, OST_Materials = -2000700,
        OST_Casework = -2001000, OST_ElectricalEquipment = -2001040, OST_ElectricalFixtures = -2001060,
        OST_LightingFixtures = -2001120, OST_MechanicalEquipment = -2001140, OST_PlumbingFixtures = -2001160,
        OST_StructuralFoundation = -2001300, OST_StructuralFraming = -2001320, OST_StructuralColumns = -2001330,
        OST_SpecialityEquipment = -2001350, OST_RvtLinks = -2001352, OST_RoofSoffit = -2001393,
        OST_ProjectInformation = -2003101, OST_Mass = -2003400,
        OST_DuctCurves = -2008000, OST_DuctFitting = -2008010, OST_DuctTerminal = -2008013,
        OST_DuctAccessory = -2008016, OST_FlexDuctCurves = -2008020, OST_PipeCurves = -2008044,
        OST_PipeFitting = -2008049, OST_FlexPipeCurves = -2008050, OST_PipeAccessory = -2008055,
        OST_CommunicationDevices = -2008081, OST_DataDevices = -2008083, OST_FireAlarmDevices = -2008085,
        OST_LightingDevices = -2008087, OST_Sprinklers = -2008099, OST_CableTrayFitting = -2008126,
        OST_ConduitFitting = -2008128, OST_CableTray = -2008130, OST_Conduit = -2008132,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        WALL_ATTR_WIDTH_PARAM, FLOOR_ATTR_THICKNESS_PARAM, STRUCTURAL_MATERIAL_PARAM, IFC_EXPORT_ELEMENT_AS,
        LEVEL_IS_BUILDING_STORY, LEVEL_IS_STRUCTURAL, LEVEL_ELEV,
        RBS_PIPE_DIAMETER_PARAM, RBS_CURVE_DIAMETER_PARAM, RBS_CURVE_WIDTH_PARAM, RBS_CURVE_HEIGHT_PARAM,
    }

    public enum CategoryType { Invalid = 0, Model = 1, Annotation = 2, Internal = 3, AnalyticalModel = 4 }
    public enum ConnectorProfileType { Invalid = -1, Round = 0, Rectangular = 1, Oval = 2 }
    public enum WallKind { Unknown = -1, Basic = 0, Curtain = 1, Stacked = 2 }
    public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }
    public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3 }
    public enum FailureSeverity { None = 0, Warning = 1, Error = 2 }
    public enum FailureProcessingResult { Continue = 0, ProceedWithCommit = 1 }
}
