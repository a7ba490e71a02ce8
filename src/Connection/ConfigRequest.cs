/*
 * Request of the remote configuration: the type of GameController.ConfigRequest, which nothing assigns.
 */
namespace Connection
{
    public class ConfigRequest
    {
    }
}
