using System;
using log4net;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.DataModel.Providers
{
	/// <summary>
	/// Loads the generic (view) parameters of one node through RequestGeneric and keeps them in
	/// SetupCache; CompassSetupService converts them into dynamic setup limits.
	/// </summary>
	public class GenericParameterProvider : BaseProvider
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(GenericParameterProvider));

		public GenericParameterProvider(NodeKey key)
			: base(key)
		{
			nodeKey = key.ToString();
			cacheKey = new CacheKey(typeof(GenParameter[]), key);
		}

		public GenParameter[] Parameters { get { return SetupCache.Get(cacheKey) as GenParameter[]; } }

		public override bool IsLoaded { get { return Parameters != null; } }

		public override void DoSRequest(bool fromserver)
		{
			RequestGeneric request = new RequestGeneric(key.Server, key, fromserver);
			request.RequestService = SetupModel.Instance.RequestService;
			request.BeginSync();
			if (request.FinishedResult != Request.FinishedResults.Ok)
				return;
			GenParameter[] parameters;
			ServerFeedBack fb = request.GetResults(out parameters);
			if (fb != null && fb.ErrorCode != 0)
				log.Error("Error when requesting generic parameters (" + nodeKey + "): " + fb.ErrorText);
			else if (parameters != null)
				SetupCache.Insert(cacheKey, parameters);
		}

		/// <summary>
		/// The generic parameters are saved with the unit they belong to, not on their own.
		/// </summary>
		public override void Update()
		{
		}
	}
}
