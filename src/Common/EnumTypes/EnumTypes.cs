/*
 * Declares enums for mouse states, folders, save scopes, results, model structure levels, button
 * states and loading stages, each starting at 0.
 */
namespace Common.EnumTypes
{
    public enum eMouseStat { LBtnClick = 0, LBtnDblClick }

    public enum eFolder { Bin = 0, Config, Fabric, Model, ModelData, Scene, Temp }
    public enum eSave { All = 0, Model, Config }
    public enum eResult { Fail = 0, Success }

    public enum eModelStruct { Group = 0, Parts }
    public enum eBtnStat { Normal = 0, Click, Select }
    public enum eLoading { Init = 0, Start, End, Fail, Empty, Hide}
}
