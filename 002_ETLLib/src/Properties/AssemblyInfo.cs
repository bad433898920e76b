// Konfiguracja log4net czytana z pliku konfiguracyjnego uruchomionego programu (App.config)
[assembly: log4net.Config.XmlConfigurator]
