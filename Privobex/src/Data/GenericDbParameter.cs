using System.Data;

namespace Privobex.Data
{
    /// <summary>
    /// Represents a parameter to a <see cref="DatabaseContext"/>.
    /// </summary>
    public sealed class GenericDbParameter
    {
        public GenericDbParameter(string name, DbType dbType, int size, ParameterDirection direction, object value)
        {
            this.Name = name;
            this.DbType = dbType;
            this.Size = size;
            this.Direction = direction;
            this.Value = value;
        }

        /// <summary>
        /// Gets the parameter name, including the @ symbol.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Gets the <see cref="DbType"/> of the parameter.
        /// </summary>
        public DbType DbType { get; private set; }
        /// <summary>
        /// Gets the value size if the parameter passes a string.
        /// </summary>
        public int Size { get; private set; }
        /// <summary>
        /// Gets the direction of the parameter.
        /// </summary>
        public ParameterDirection Direction { get; private set; }
        /// <summary>
        /// Gets or sets the value of the parameter.
        /// </summary>
        public object Value { get; set; }
    }
}
