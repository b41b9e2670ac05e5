/*
 * Exposes an Excel version paired with a registry view option, and names any version.
 */
using System.Collections.Generic;

namespace L2AutoTradeBootstrap
{
    public interface IExcelVersionResolver
    {
        KeyValuePair<ExcelVer, RegWow64Options> ExcelVersion { get; }

        string GetExcelVersionName(ExcelVer ver);
    }
}
