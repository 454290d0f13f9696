/*
 * Sends measurement-on-demand requests for a set of keys to one server and passes each successful
 * MoDResponse to ServerUpdate listeners. RequestMeasurementOnDemand starts the request
 * asynchronously. RequestFinished then detaches itself, logs the request at debug level and raises
 * the update keyed by the requested key list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector.DataCollector.Requests;
using NorsaVex.Compass.WebServiceDef.UserService;
using log4net;
using NorsaVex.Compass.ServerCommunication;

namespace NorsaVex.Compass.DataCollector.DataCollector.Servers
{
  public class MoDHandler
  {
    protected static ILog log = LogManager.GetLogger(typeof(MoDHandler));
    string server;

    public event GlobalDelegates.CacheObjectDelegate ServerUpdate;      

    public MoDHandler(string server)
    {
        this.server = server;        
    }

    public void RequestMeasurementOnDemand(string id, List<string> keys)
    {
      // The id travels with the request, and the keys are copied into an array, so later changes
      // to the list are not sent.
      var req = new RequestMod(keys.ToArray(), server, id);
      req.FinishedEvent += this.RequestFinished;
      req.RequestService = ConnectorPlugin.WebRequestService;
      req.BeginAsync();
    }

    void RequestFinished(Request req)
    {
      var request = (RequestMod)req;
      // The handler detaches itself, so the finished request no longer references this handler.
      request.FinishedEvent -= this.RequestFinished;
      // A failed request holds no answer (its result is the enum's default), so nothing is pushed.
      if (request.FinishedResult != Request.FinishedResults.OK)
      {
        log.Warn("MoD Request returned no result from Server: " + server);
        return;
      }
      var result = request.GetResult();
      this.LogRequest(server, request.Requests.ToList(), result);
      // Listeners get the requested keys as a fresh list and the response as the event data.
      OnServerUpdate(typeof(MoDResponse), request.Requests.ToList(), result);
    }

    protected virtual void OnServerUpdate(Type type, object requests, object e)
    {
      var handler = ServerUpdate;
      if (handler != null)
        handler(type, requests, e);
    }


    void LogRequest(string server, List<string> keys, MoDResponse response)
    {
      // Returning early when debug logging is off skips the response's ToString and the loop over
      // the keys.
      if (!log.IsDebugEnabled)
        return;

      log.Debug("MoD Request Submitted to Server: " + server);
      log.Debug("MoDResponse: " + response.ToString());
      foreach (var key in keys)
      {
        log.Debug("Key: " + key);
      }
    }
  }
}
