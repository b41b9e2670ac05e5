/*
 * Names Excel releases by number; Unknown is -1, apart from them.
 */
namespace L2AutoTradeBootstrap
{
    public enum ExcelVer
    {
        Unknown = -1,

        V2003 = 11,
        V2007 = 12,
        V2010 = 14,
        V2013 = 15
    }
}
