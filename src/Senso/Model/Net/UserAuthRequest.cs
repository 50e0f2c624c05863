/*
 * Three serializable request payloads for user authentication. Each carries a Mode value, its
 * identifying fields and the client version, and the Mode value tells the variants apart.
 */
using System;

namespace Pellabex.Senso.Model.Net
{
	[Serializable]
	public class UserAuthRequestByIdUid : WebServiceRequestData
	{
		/// <summary>
		/// Mode is not initialised, so it keeps the uint default of 0. That sets this variant apart
		/// from the other two request classes, which use 1 and 2.
		/// </summary>
		public uint Mode;

		public uint Id;
		public string Uid;

		public int ClientVersion;

		public UserAuthRequestByIdUid(uint id, string uid, int clientVersion)
		{
			Id = id;
			Uid = uid;
			ClientVersion = clientVersion;
		}
	}

	[Serializable]
	public class UserAuthRequestByIdToken : WebServiceRequestData
	{
		public uint Mode = 1;

		public uint Id;
		public string Token;

		public int ClientVersion;

		public UserAuthRequestByIdToken(uint id, string token, int clientVersion)
		{
			Id = id;
			Token = token;
			ClientVersion = clientVersion;
		}
	}

	[Serializable]
	public class UserAuthRequestByPlatformCredentials : WebServiceRequestData
	{
		public uint Mode = 2;

		public string DeviceId;
		public string PlatformUserId;
		public string PlatformUserName;
		public int ClientVersion;

		public UserAuthRequestByPlatformCredentials(string deviceId, string platformUserId, string platformUserName, int clientVersion)
		{
			DeviceId = deviceId;
			PlatformUserId = platformUserId;
			PlatformUserName = platformUserName;
			ClientVersion = clientVersion;
		}
	}
}
