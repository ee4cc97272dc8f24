using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using UiPath.Terminal.Data;

  namespace UiPath.Terminal.Helpers
{
    public class ConnectionStringHelper
  {
      public static string Serialize(ConnectionData connectionData)
    {
          string json = string.Empty;
          if (connectionData != null)
        {
              using (MemoryStream memoryStream = new MemoryStream())
          {
                  new DataContractJsonSerializer(connectionData.GetType()).WriteObject(memoryStream, connectionData);
                  // Encoding.Default is used both here and in Deserialize, so the bytes round-trip
                  // only if both sides agree on it.
                  json = Encoding.Default.GetString(memoryStream.ToArray());
                  memoryStream.Close();
              }
          }
          // Double quotes are swapped for single quotes so the string can sit inside a quoted
          // value; Deserialize reverses this. A single quote inside a data value is written as
          // the JSON escape \u0027 first, so it comes back as itself.
          return json.Replace("'", "\\u0027").Replace('"', '\'');
      }

      public static ConnectionData Deserialize(string connectionString)
    {
          ConnectionData connectionData = null;
          // A null connection string throws here; an empty one is not JSON and fails in
          // ReadObject.
          using (MemoryStream memoryStream = new MemoryStream(Encoding.Default.GetBytes(connectionString.Replace('\'', '"'))))
        {
              connectionData = (ConnectionData) new DataContractJsonSerializer(typeof(ConnectionData)).ReadObject(memoryStream);
              memoryStream.Close();
          }
          return connectionData;
      }
  }
}
