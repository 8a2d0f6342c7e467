/*
 * Plain data class holding a listener's name and description as strings.
 */
namespace Gateway.ListeningService.Model
{
    public class Listener
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
