// Stand-in for the OPC UA client stack: status checks on a service result (here a StatusCode).
namespace Opc.Ua
{
    public static class ServiceResult
    {
        public static bool IsBad(StatusCode status)
        {
            return StatusCode.IsBad(status);
        }
    }
}
