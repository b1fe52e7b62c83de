/*
 * Stores a user's name, mail and pass as a SQLite row keyed by a caller-supplied Id, and renders
 * it as JSON text.
 */
namespace ValneTra.BusinessLayer
{
    using Contracts;
    using SQLite;
    using Newtonsoft.Json;

    public class User : IBusinessEntity
    {
        [PrimaryKey]
        public int Id { get; set; }      
        public string Name { get; set; }
        public string Mail { get; set; }
        public string Pass { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
