namespace dortarel.Data
{
    /// <summary>
    /// The parts of a SQL Server connection string as ConnectionManager reads them from
    /// entegrasyon.dat, with the whole string it read them from.
    /// </summary>
    public class BaseConfiguration
    {
        public string DataSource { get; set; }
        public string Catalog { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string ConnectionString { get; set; }
    }
}
