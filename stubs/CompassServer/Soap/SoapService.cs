// Stand-in for the backend server (not in this repository): one of its SOAP services, reached at the
// URL whose last path segment is the service's name (e.g. .../cmmServer); operations by call name.
using System;
using System.Collections.Generic;

namespace CompassServer.Soap
{
    public abstract class SoapService
    {
        private readonly Dictionary<string, Func<SoapRequest, SoapResponse>> operations =
            new Dictionary<string, Func<SoapRequest, SoapResponse>>(StringComparer.Ordinal);

        protected SoapService(string name)
        {
            Name = name;
        }

        public string Name { get; }

        protected void Operation(string name, Func<SoapRequest, SoapResponse> handler)
        {
            operations[name] = handler;
        }

        public SoapResponse Invoke(SoapRequest request)
        {
            if (!operations.TryGetValue(request.Name, out Func<SoapRequest, SoapResponse> handler))
                throw new SoapException($"{Name} has no operation '{request.Name}'.");
            return handler(request);
        }
    }
}
