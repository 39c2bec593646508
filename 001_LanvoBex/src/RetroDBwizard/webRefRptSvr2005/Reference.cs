using System.Web.Services;
using System.Web.Services.Protocols;

namespace RetroDBwizard.webRefRptSvr2005
{
    /// <summary>
    /// Client proxy of the Reporting Services 2005 SOAP endpoint (ReportService2005.asmx); the
    /// wizard only points it at the server (Url, Credentials).
    /// </summary>
    [WebServiceBinding(Name = "ReportingService2005Soap", Namespace = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices")]
    public class ReportingService2005 : SoapHttpClientProtocol
    {
    }
}
