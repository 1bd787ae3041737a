// Stand-in for Revit's API (the host program, not available here): the enumerations the add-in
// names. Holds only called values; BuiltInCategory carries Revit's real category ids.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011, OST_Floors = -2000032, OST_Roofs = -2000035, OST_Ceilings = -2000038,
        OST_Stairs = -2000120, OST_Ramps = -2000180, OST_Levels = -2000240, OST_Views = -2000279,
        OST_Materials = -2000700, OST_PlumbingFixtures = -2001160, OST_StructuralFoundation = -2001300,
        OST_StructuralColumns = -2001330, OST_MechanicalEquipment = -2001140, OST_RvtLinks = -2001352,
        OST_RoofSoffit = -2001393, OST_GenericModel = -2000151, OST_ProjectInformation = -2003101,
        OST_DuctCurves = -2008000, OST_DuctFitting = -2008010, OST_DuctTerminal = -2008013,
        OST_DuctAccessory = -2008016, OST_PipeCurves = -2008044, OST_PipeFitting = -2008049, OST_PipeAccessory = -2008055,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        /// <summary>
        /// These members count up from 0 after INVALID, unlike Revit, where each built-in parameter
        /// has its own negative id, so casting one to int here gives no real parameter id.
        /// </summary>
        WALL_ATTR_WIDTH_PARAM, FLOOR_ATTR_THICKNESS_PARAM, STRUCTURAL_MATERIAL_PARAM, IFC_EXPORT_ELEMENT_AS,
        LEVEL_IS_BUILDING_STORY, LEVEL_IS_STRUCTURAL, RBS_PIPE_DIAMETER_PARAM,
    }

    public enum CategoryType { Model = 1, Annotation = 2, Internal = 3, AnalyticalModel = 4 }
    public enum ConnectorProfileType { Round = 0, Rectangular = 1, Oval = 2 }
    public enum WallKind { Basic = 0, Curtain = 1, Stacked = 2 }
    public enum StorageType { Integer = 1, Double = 2, String = 3, ElementId = 4 }
    public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3 }
    public enum FailureSeverity { Warning = 1, Error = 2 }
    public enum FailureProcessingResult { Continue = 0, ProceedWithCommit = 1 }
}
