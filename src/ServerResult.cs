/*
 * Holds a JSON result whose "User" property Newtonsoft maps onto player, a PlayerData_Remote.
 */
using UnityEngine;


using JProperty = Newtonsoft.Json.Linq.JProperty;
using JObject = Newtonsoft.Json.Linq.JObject;
using JArray = Newtonsoft.Json.Linq.JArray;
using JToken = Newtonsoft.Json.Linq.JToken;
using JValue = Newtonsoft.Json.Linq.JValue;
using JTokenType = Newtonsoft.Json.Linq.JTokenType;


[System.Serializable]
public class ServerResult
{
	[Newtonsoft.Json.JsonProperty("User")]
	public PlayerData_Remote player;

}
