/*
 * Shared enumerations for the GateWay.Data namespace, each with explicit integer values starting
 * at zero, covering work status, pixel format, value kinds, image features, item error states, tab
 * layout, binding kinds and DogStateEnum states.
 */
namespace GateWay.Data
{
    #region 枚举类型
    public enum WORKSTATUS
    {
        FREE = 0,
        //检测机器忙
        BUSY = 1,
        STOP = 2
    }

    public enum MPixelFormat
    {
        /// <summary>
        /// Unknow is the zero value, so an unassigned MPixelFormat field or property defaults to
        /// it.
        /// </summary>
        Unknow = 0,
        Gray8 = 1,
        Rgb24 = 2,
    }


    public enum ValueTypeEnum
    {
        INT = 0,
        STRING = 1,
        FLOAT = 2,
    }

    public enum ImageFeatureName
    {
        Image = 0,
        Height = 1,
        Width = 2,
        PixelFormat = 3
    }

    public enum ItemState
    {
        Normal = 0,
        GetParamErro = 1,
        SetParamErro = 2,
    }

    public enum TabTypeEnum
    {
        List=0,
        Panal=1
    }

    public enum BindingDataType
    {
        normal = 0,
        list = 1,
        custom = 2,
    }

    public enum DogStateEnum
    {
        Default = 0,
        NORMAL = 1,
        OVERDUE = 2,
        UNDETECTED = 3
    }

    #endregion
}
