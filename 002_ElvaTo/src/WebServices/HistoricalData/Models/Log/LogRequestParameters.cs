using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using ElvaTo.Core.Const;
using ElvaTo.Logging.Const;

namespace ElvaTo.WebServices.HistoricalData.Models.Log
{
    /// <summary>
    /// Request body for a historical log query. Members with JsonProperty are sent under those
    /// names; JsonIgnore members stay on the client.
    /// </summary>
    public class LogRequestParameters
    {

        /// <summary>
        /// Default for ElementMaxNumber. A query asks for at most 100 entries unless a server
        /// parameter named like that property overrides it.
        /// </summary>
        public const int MaxNumberOfItems = 100;


        /// <summary>
        /// El nombre del registre d'events que es vol consultar
        /// </summary>
        [JsonProperty("logListName")]
        public string LogListName { get; set; }

        /// <summary>
        /// El nivell mínim a filtrar
        /// </summary>
        [JsonProperty("minLevel")]
        public int MinLevel { get; set; }

        /// <summary>
        /// El nivell màxim a filtrar
        /// </summary>
        [JsonProperty("maxLevel")]
        public int MaxLevel { get; set; }

        /// <summary>
        /// Només els Codis d'events que es volen consultar
        /// </summary>
        [JsonProperty("eventCodes")]
        public List<string> EventCodes { get; private set; }

        /// <summary>
        /// Donat que hi ha àlarmes que poden arribar a ser molt llargues es pot limitar a només alguns tipus d'àlarmes. 
        /// Aquesta opció NO es pot harcodejar en les llistes estàtiques perquè no deixa escalar el sistema en llistes al futur en que es vulgui activar segons es necessiti, per exemple el filtre de prioritat només s'aplicarà per la llista d'alarmes i esdeveniments i no pel registre de operacions bits i qualitats o per la notificació d'esdeveniments.
        /// </summary>
        [JsonProperty("priorityFilter")]
        public PriorityFilter PriorityFilter { get; protected set; }

        /// <summary>
        /// Llista de nom de propietats retornades en la consulta
        /// </summary>
        [JsonProperty("properties")]
        public List<string> Properties { get; protected set; }

        /// <summary>
        /// Llista de estadis en el que es vol consultar l'historic es donen en minuscula non unsigned char sence % final.
        /// </summary>
        [JsonProperty("filters")]
        public List<string> Filters { get; protected set; }

        /// <summary>
        /// Indica com es combinen les propietats definides en el filtre,
        /// 0 = OR,
        /// 1 = AND
        /// </summary>
        [JsonProperty("logicalOperator")]
        public bool LogicalOperator { get; protected set; }

        /// <summary>
        /// Indica si la consulta vol informar si hi ha paginació activa o no.
        /// </summary>
        [JsonProperty("eventNotification")]
        public bool EventNotification { get; protected set; }

        /// <summary>
        /// Informa dels formats de representació dels valors de el registre (Esdeveniment o detall)
        /// </summary>
        [JsonProperty("format")]
        public string Format { get; protected set; }

        /// <summary>
        /// Informa dels dominis que es volen representar als registres criteri != null
        /// </summary>
        [JsonProperty("domain")]
        public string Domain { get; protected set; }

        /// <summary>
        /// Informa de la naturalesa que es volen representar als registres criteri != null
        /// </summary>
        [JsonProperty("nature")]
        public string Nature { get; protected set; }

        /// <summary>
        /// Identificador del registre d'inici de la consulta
        /// </summary>
        [JsonProperty("logIndex")]
        public LogIndex LogIndex { get; protected set; }

        /// <summary>
        /// Obtens o estableix un valor que indica si aquest element és per defecte.
        /// Si aquest element és per defecte, informa que el seu llistat de filtres ( Filters)
        /// conté valors establers per el servidor i que no es poden modificar per part de
        /// la UI/Client. 
        /// Els filtres de la llista seran o bé Data_Servidor o Estacions (L'usuari només pot 
        /// editar els codis d'esdeveniments per aquest tipus d'element)
        /// </summary>
        [JsonProperty("default")]
        public bool Default { get; set; }

        // ********************
        // Propietats d'ús intern
        //*********************
       

        /// <summary>
        /// Llista de codis d'esdeveniments que NO es volen consultar
        /// </summary>
        /// <remarks>
        /// Aquesta llista no s'ha de serialitzar!
        /// </remarks>
        [JsonIgnore]
        public List<string> LockedEventCodes { get; set; }

        /// <summary>
        /// Obtens o estableix un valor que indica si aquest objete es pot modificar com a filtre de la cerca
        /// </summary>
        [JsonIgnore]
        public bool AllowChanges { get; set; }

        /// <summary>
        /// Obtens un diccionari que recupera de manera eficient l'estat de cada tipus d'esdeveniment (Esdeveniments visibles i ocults)
        /// </summary>
        /// <value>The event code dictionary.</value>
        [JsonIgnore]
        public Dictionary<string, bool> EventCodeDictionary { get; private set; }

        /// <summary>
        /// Inicialitza un nou filtre amb l'array de codis d'esdeveniment suportats.
        /// </summary>
        /// <returns>La propera representació d'aquest objecte (Retorna this)</returns>
        /// <param name="events">Llista d'esdeveniments suportats pel dispositiu (En cas de ser null, es cerquen tots)</param>
        public LogRequestParameters InitEventCodes(IEnumerable<LogSupportedEventCode> events)
        {
            // Afegim o tots i tots els tipus d'esdeveniments de 0 a LogEventMAX perque si en el futur el servidor en vol afegir un nou no s'ha de tocar aquest fitxer

            // Obtenim la llista d'esdeveniments suportats (Ordenats segons el valor de l'enumeració i sense autoduplicats), o be tots si no en suportem cap per defecte.
            EventCodes = LogSupportedEventCodeHelper.Normalize(events).Select(c => c.ToString()).ToList();

            // Actualitzem el diccionari de codis d'esdeveniments
            EventCodeDictionary = EventCodes.ToDictionary(key => key, value => true);

            // Retornem el resultat
            return this;
        }

        /// <summary>
        /// Obtiene un valor que indica el máximo número de elementos registrados que se pueden cargar.
        /// Valor por defecto es 100
        /// </summary>
        /// <value>Máximo número de elementos que se puede cargar al ejecutar el comando.</value>
        [JsonProperty("elementMaxNumber")]
        public int ElementMaxNumber { get; protected set; } = MaxNumberOfItems;
        /// <summary>
        /// Inicializa una instancia de <see cref="LogRequestParameters"/>.
        /// </summary>
        public LogRequestParameters()
        {
            // Collections start empty instead of null, so serialization and ToString never meet a
            // null list.
            EventCodes = new List<string>();
            Properties = new List<string>();
            Filters = new List<string>();
            // Stays empty until InitEventCodes runs. After that it holds one true entry per event
            // code.
            EventCodeDictionary = new Dictionary<string, bool>();

            // By default we ask for this properties.
            this.Properties = new List<string>{LogProperty.VariableName.ToString(), LogProperty.Description.ToString(), LogProperty.UserName.ToString()};
            LogicalOperator = true; // Hem de combinar els filtres amb OR cap a la plataforma, sinó un gran percentatge de les consulte no retornaran resultats perque les alarmes s'estan cercant en el SqlCompact i no en el SqlServer
        }

        /// <summary>
        /// Inicializa un nuevo filtro de acuerdo a unos parámetros por defecto definidos por el servidor
        /// </summary>
        /// <param name="actionParameters">Objeto que recoge los parámetros por defecto definidos por el servidor</param>
        public LogRequestParameters(Dictionary<string, string> actionParameters)
        {
            // EventCodes and EventCodeDictionary are not created here. InitEventCodes after the
            // loop assigns both.
            Properties = new List<string>();
            Filters = new List<string>();

            // Se informan las asignaciones por defecto del servidor
            var properties = GetType().GetRuntimeProperties().ToList();

            // Collects the event codes the server enables. A code counts only when its value is
            // exactly "1", so "true" or "0" leave it out.
            var logSupportedEventCodes = new List<LogSupportedEventCode>();

            // Obtenemos los parámetros que se envían por defecto desde el servidor
            foreach (var parameter in actionParameters)
            {
                // Verificamos si el tipo está relacionado con un codigo de evento
                LogSupportedEventCode code;
                // The key is matched to an enum name ignoring case. A key can be both an event
                // code and a property name, and each branch below runs on its own.
                if (Enum.TryParse(parameter.Key, true, out code) && parameter.Value == "1")
                {
                    logSupportedEventCodes.Add(code);
                }

                // Configuramos todas las propiedades que llenan el servidor a parte de los códigos de evento
                var propertyInfo = properties.FirstOrDefault(q => string.Equals(q.Name, parameter.Key, StringComparison.CurrentCultureIgnoreCase));
                // Any public property matches by name, ignoring case, including those with private
                // or protected setters, because the setter is reached through reflection.
                if (propertyInfo != null)
                {
                    // Se cambia a tipo explicito de la propiedad
                    // Text that cannot be converted, such as "abc" for an int or any value for a
                    // list property, is skipped.
                    try
                    {
                        var newValue = Convert.ChangeType(parameter.Value, propertyInfo.PropertyType);
                        propertyInfo.SetValue(this, newValue, null);
                    }
                    catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                    {
                    }

                    // Se marcan los filtros de las propiedades de nombre y filtres.
                    if (parameter.Key == "logListName")
                    {
                        // This check is case-sensitive, unlike the lookup above. Only the exact
                        // key "logListName" gets here.
                        LogListName = parameter.Value;
                    }
                    // Exact-case key. A non-empty domain or nature value becomes a filter, so
                    // Filters follows the enumeration order of the dictionary.
                    if (parameter.Key == "domain" && !string.IsNullOrEmpty(parameter.Value))
                    {
                        Filters.Add(parameter.Value);
                    }
                    if (parameter.Key == "nature" && !string.IsNullOrEmpty(parameter.Value))
                    {
                        Filters.Add(parameter.Value);
                    }
                }
            }

            // Procesamos los filtros de de tipo de evento (que no están en las propiedades)
            InitEventCodes(logSupportedEventCodes);

            // Amb independència de la configuració, sempre cal cercar aquestes 3 propietats en concret que son les del missatge.
            this.Properties = new List<string> { LogProperty.VariableName.ToString(), LogProperty.Description.ToString(), LogProperty.UserName.ToString() };
            // Properties and LogicalOperator end the same as in the parameterless constructor.
            // Keep the two in step.
            LogicalOperator = true; // Hem de combinar els filtres amb OR cap a la plataforma, sinó un gran percentatge de les consulte no retornaran resultats perque les alarmes s'estan cercant en el SqlCompact i no en el SqlServer
        }

        /// <summary>
        /// Convierte la instancia actual en una representación de cadena de texto para propósitos de Depuración.
        /// </summary>
        /// <inheritdoc />
        public override string ToString()
        {
            // A null EventCodes prints as an empty list instead of throwing.
            return string.Format("Loglist={0}; Min={1}; Max={2}; Events={3}", LogListName, MinLevel, MaxLevel, string.Join(", ", EventCodes ?? Enumerable.Empty<string>()));
        }
    }

    /// <summary>
    /// Starting point of a query. The JSON names are sent exactly as written in the attributes, so
    /// any change to them changes the wire format.
    /// </summary>
    public class LogIndex
    {
        /// <summary>
        /// Es el id del registre inicial de la consulta
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Es el valor de esdeveniment del registre inicial de la consulta
        /// </summary>
        [JsonProperty("lowEventValue")]
        public int LowEventValue { get; set; }

        /// <summary>
        /// Es el valor de esdeveniment del registre superior de la consulta
        /// </summary>
        [JsonProperty("highEventValue")]
        public int HighEventValue { get; set; }

        /// <summary>
        /// És la estacció de inici de la consulta
        /// </summary>
        [JsonProperty("station")]
        public int Station { get; set; }
    }
}
