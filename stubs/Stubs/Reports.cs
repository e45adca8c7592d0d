// Stand-in for NetPower and TorlaVex, the usage report services, which can't be had here: there is
// no report server, so each call writes one Trace line with its name and arguments.
using System.Diagnostics;

namespace NetPower.Common.Enums
{
    public enum PrivilegeCategory
    {
        Nul,
        VipBefull,
        VipYear,
        VipOnce1,
        VipOnce2
    }
}

namespace NetPower.AnalysisReport
{
    using NetPower.Common.Enums;

    public static class AnalysisReportHelper
    {
        public static void Report_ClickLogin()
        {
            Trace.WriteLine("Report_ClickLogin()");
        }

        public static void Report_OpenVipPage(string from)
        {
            Trace.WriteLine($"Report_OpenVipPage({from})");
        }

        public static void Report_VipBuy(PrivilegeCategory category, int price, string unit, string channel, string orderNo, bool isSuc, string way)
        {
            Trace.WriteLine($"Report_VipBuy({category}, {price}, {unit}, {channel}, {orderNo}, {isSuc}, {way})");
        }
    }
}

namespace NetPower.Analysis
{
    public static class AnalysisManager
    {
        public static void ReportCustomEvent(string name, object data)
        {
            Trace.WriteLine($"NetPower ReportCustomEvent({name}, {data})");
        }
    }
}

namespace TorlaVex.Analysis
{
    public static class AnalysisManager
    {
        public static void ReportCustomEvent(string name)
        {
            Trace.WriteLine($"TorlaVex ReportCustomEvent({name})");
        }
    }
}
