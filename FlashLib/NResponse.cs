/*
 * Carries one device reply: its status code, payload bytes and an error value.
 */
namespace ObvaRo.FlashLib
{
    public class NResponse
    {

        public NResponse()
        {
        }
        public int Status { get; set; }
        public byte[] Data { get; set; }
        public int Error { get; set; }
    }
}
