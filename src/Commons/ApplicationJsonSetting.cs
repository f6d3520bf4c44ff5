using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ralrolix.Start.Commons
{
	internal class ApplicationJsonSetting
    {
		public static JsonSerializerSettings Create()
        {
			// A new settings object is built on each call, so callers can change their copy
			// without affecting others.
			var result = new JsonSerializerSettings()
			{
				DateFormatHandling = DateFormatHandling.MicrosoftDateFormat,
				MissingMemberHandling = MissingMemberHandling.Ignore,
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
				FloatParseHandling = FloatParseHandling.Decimal,
				ContractResolver = new CamelKeyResolver(),
			};

			return result;
		}

		public class CamelKeyResolver : DefaultContractResolver
		{
			protected override string ResolvePropertyName(string propertyName)
			{
				// Lowercases only the first character and keeps the rest, so "UserName" becomes
				// "userName" and "ID" becomes "iD". An empty name stays empty.
				var result = propertyName.Substring(0, Math.Min(1, propertyName.Length)).ToLower();
				if (propertyName.Length > 1)
				{
					result = result + propertyName.Substring(1, propertyName.Length - 1);
				}
				return result;
			}
		}
	}
}
