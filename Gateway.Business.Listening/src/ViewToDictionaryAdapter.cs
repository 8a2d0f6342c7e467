/*
 * Builds a Dictionary from an IDictionaryView by adding, at construction, each key in the view's
 * Keys with the value that TryGetValue returns for it.
 */
using Gateway.Plugin.Common.HostViews;
using ProjectBase.Configuration;

namespace Gateway.Business.Listening
{
    public class ViewToDictionaryAdapter : Dictionary
    {
        private readonly IDictionaryView _dict;

        public ViewToDictionaryAdapter(IDictionaryView dict)
        {
            _dict = dict;

            string value;
            foreach (var key in dict.Keys)
            {
                dict.TryGetValue(key, out value);
                Add(key, value);
            }
        }
    }
}
