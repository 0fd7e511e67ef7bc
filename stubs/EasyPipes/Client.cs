// Stand-in for the EasyPipes library (named-pipe RPC). The working client and server are written in Step 4.
namespace EasyPipes
{
    public class Client
    {
    }
}
