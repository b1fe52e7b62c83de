/*
 * Fixed set of server endpoints, each pairing a number with a base URL; the private constructor
 * leaves Live and Test as the only instances.
 */
namespace ValneTra.ServiceAccessLayer
{
  public sealed class Server
  {
    public readonly int Value;
    public readonly string Description;

    private Server(int value, string description)
    {
      this.Value = value;
      this.Description = description;
    }

    public static readonly Server Live = new Server(1, "http://api.live-service.example");
    public static readonly Server Test = new Server(2, "http://api.test-service.example");
  }
}
