/*
 * Declares a class with no members, so its instances carry no data.
 */
namespace Gateway.ReportingService.Model
{
    public class ReportingInfoResponse
    {
    }
}
