// Stand-in for ServiceStack v3 (not served): the route table, paths with {Name} variables and verbs.
namespace ServiceStack.ServiceHost
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public interface IServiceRoutes
    {
        /// <summary>Maps a path such as "/agents/{Id}" and its verbs (comma separated) to a request DTO.</summary>
        IServiceRoutes Add<TRequest>(string restPath, string verbs);
    }

    internal class RestPath
    {
        private readonly string[] _segments;
        private readonly string[] _verbs;

        public RestPath(Type requestType, string path, string verbs)
        {
            RequestType = requestType;
            _segments = Split(path);
            // A null verbs string throws here, while in ServiceStack a route given no verbs
            // accepts every verb.
            _verbs = verbs.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => v.ToUpperInvariant()).ToArray();
        }

        public Type RequestType { get; }

        public static string[] Split(string path)
        {
            return path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public bool AllowsVerb(string verb)
        {
            return _verbs.Contains(verb.ToUpperInvariant());
        }

        /// <summary>Returns the path variables when the segments match, otherwise null.</summary>
        public Dictionary<string, string> Match(string[] segments)
        {
            // Segment counts must be equal, so wildcard variables such as {Path*}, which
            // ServiceStack matches across several segments, are not supported.
            if (segments.Length != _segments.Length)
            {
                return null;
            }

            var variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < segments.Length; i++)
            {
                string segment = _segments[i];
                if (segment.StartsWith("{") && segment.EndsWith("}"))
                {
                    variables[segment.Substring(1, segment.Length - 2)] = Uri.UnescapeDataString(segments[i]);
                }
                else if (!string.Equals(segment, segments[i], StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }

            return variables;
        }
    }

    internal class ServiceRoutes : IServiceRoutes
    {
        public readonly List<RestPath> Paths = new List<RestPath>();

        public IServiceRoutes Add<TRequest>(string restPath, string verbs)
        {
            Paths.Add(new RestPath(typeof(TRequest), restPath, verbs));
            return this;
        }
    }
}
