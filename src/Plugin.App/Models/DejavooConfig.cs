namespace Plugin.App.Models
{
    /// <summary>Конфигурация текущего компьютера.</summary>
    public class DejavooConfig
    {
        /// <summary>Сервер.</summary>
        /// <value>Атрибут является обязательным.</value>
        public string Server { get; set; }

        /// <summary>Список терминалов.</summary>
        /// <value>Атрибут является обязательным.</value>
        public DejavooTerminal[] Terminals { get; set; }

        /// <summary>Конструктор.</summary>
        public DejavooConfig()
        {
        }
    }
}
