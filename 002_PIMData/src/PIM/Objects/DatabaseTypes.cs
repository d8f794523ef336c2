using BuilderOperator = de.BrileTia.Data.SQL.Builder.Operator;

namespace de.BrileTia.PIM.Objects
{
    /// <summary>
    /// The spelling DatabaseTypes.Database.Types.Operator.X of older callers for the SQL builder's <see cref="BuilderOperator"/>.
    /// </summary>
    public static class DatabaseTypes
    {
        public static class Database
        {
            public static class Types
            {
                public static class Operator
                {
                    public new const BuilderOperator Equals = BuilderOperator.Equal;
                    public const BuilderOperator GreaterThen = BuilderOperator.Higher;
                }
            }
        }
    }
}
