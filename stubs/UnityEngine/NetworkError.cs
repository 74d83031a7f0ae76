// Stand-in for Unity's legacy UNet error codes (UnityEngine.Networking.NetworkError): only the values the project names.
namespace UnityEngine.Networking
{
    public enum NetworkError
    {
        WrongHost = 1,
        Timeout = 6
    }
}
