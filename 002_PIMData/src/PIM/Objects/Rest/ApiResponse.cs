namespace de.BrileTia.PIM.Objects.Rest
{
    /// <summary>Die Antwort der REST-Schnittstelle des PIM-Servers: <c>{"data": ...}</c>.</summary>
    public class ApiResponse<T>
    {
        public T Data { get; set; }
    }
}
