using System;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using ElvaTo.Logging.Const;
using ElvaTo.Models;

namespace ElvaTo.WebServices.HistoricalData.Models.Log
{
    /// <summary>
    /// One log entry. By position, Properties holds 0 variable name, 1 description, 2 user name and
    /// 3 onward extra values. The getters below assume Properties is not null.
    /// </summary>
    public class LogValue
    {

        /// <summary>
        /// Identificador del registre
        /// </summary>
        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Tipus del codi d'esdeveniment segons LogSuportedEvent
        /// </summary>
        [JsonProperty("eventCode")]
        public LogSupportedEventCode EventCode { get; set; }

        /// <summary>
        /// Si l'ha de saber per excepcio que una línea verndra corrupte de la llista de picpc per l'usuari en particular
        /// </summary>
        [JsonProperty("corrupted")]
        public bool Corrupted { get; set; }

        /// <summary>
        /// Valor de l'esdeveniment
        /// </summary>
        [JsonProperty("eventValue")]
        public long EventValue { get; set; }

        /// <summary>
        /// Propietats amb valor d'aquest esdeveniment
        /// </summary>
        [JsonProperty("properties")]
        public string[] Properties { get; set; }

        /// <summary>
        ///  Identificador del usuari, Si es una acció de usuari (4)
        ///  Corresponen a ACCIÓ de variable amb usuar (3)
        /// </summary>
        [JsonIgnore]
        public TaldaTec Account { get; set; }

        /// <summary>
        /// Obté el nom de l'usuari que ha realitzat l'acció
        /// </summary>
        /// <remarks>
        /// Depenent de la Propietat EventCode la propietat property d'aquest valor movdrà
        /// o no el nom d'usuari.
        /// </remarks>
        [Ignore]
        [JsonIgnore]
        public string UserName
        {
            get
            {
               // Entries that are not user actions give null, even when a third property exists.
               if (!IsUserAction(EventCode))
                {
                    return null;
                }
               // ElementAtOrDefault gives null when there are fewer than three properties.
               return Properties.ElementAtOrDefault(2); // 0 - variableName, 1 - Text description, 2 - Username
            }
        }
        /// <summary>
        /// Obtinc la resta de propietats que pot contenir el missatge, la variable, el usuari i les tres primeres propietats.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public string GeneralProperties
        {
            get
            {
                // Fewer than four properties leaves nothing past the first three. For example,
                // length 5 joins items 3 and 4 with CRLF.
                if (Properties.Length < 4)
                {
                    return string.Empty;
                }

                return string.Join("\r\n", Properties.Skip(3));
            }
        }

        /// <summary>
        /// Obtens el nom de la variable pertinent
        /// </summary>
        /// <remarks>
        /// normalment es pot consultar per la propietat 1, pero en el cas de 
        /// que no hi hagi un servei calcul registrat al registre no es podra
        /// fer això i farem servir la propietat 0
        /// </remarks>
        [JsonIgnore]
        public string VariableName
        {
            get
            {
                // Falls back to index 0 when index 1 is missing or empty. Gives "" when both are
                // missing or empty, never null.
                if (Properties.Length <= 1 || string.IsNullOrEmpty(Properties[1]))
                {
                    return Properties.Length == 0 || string.IsNullOrEmpty(Properties[0]) ? "" : Properties[0];
                }

                return Properties[1];

            }
        }


        /// <summary>
        /// Determines whether this instance is user action the specified eventCode.
        /// </summary>
        /// <returns><c>true</c> if this instance is user action the specified eventCode; otherwise, <c>false</c>.</returns>
        /// <param name="eventCode">Event code.</param>
        public bool IsUserAction(LogSupportedEventCode eventCode)
        {
            // Only these six codes count as user actions, and UserName depends on exactly this
            // list.
            if (eventCode == LogSupportedEventCode.AlarmUserMasked ||
               eventCode == LogSupportedEventCode.OpcUser ||
               eventCode == LogSupportedEventCode.Global6 ||
               eventCode == LogSupportedEventCode.Global7 ||
               eventCode == LogSupportedEventCode.Global8 ||
               eventCode == LogSupportedEventCode.Global9)
            {
                return true;
            }

            return false;
        }
    }
}
