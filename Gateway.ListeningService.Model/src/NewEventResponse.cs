/*
 * Plain data class carrying only a string Id, named like Event's Id.
 */
namespace Gateway.ListeningService.Model
{
    public class NewEventResponse
    {
        public string Id { get; set; }
    }
}
