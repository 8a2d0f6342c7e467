/*
 * Declares an empty class in the model namespace, with no members.
 */
namespace Gateway.ListeningService.Model
{
    public class Events
    {
    }
}
