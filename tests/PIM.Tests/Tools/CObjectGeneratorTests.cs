using System;
using System.IO;
using System.Reflection;
using System.Text;
using de.BrileTia.PIM.Objects;
using Xunit;

namespace de.BrileTia.PIM.Tests.Tools
{
    /// <summary>
    /// Dispose removes the user after each test.
    /// </summary>
    public class CObjectGeneratorTests : IDisposable
    {
        private readonly User user;

        public CObjectGeneratorTests()
        {
            // A GUID in the name keeps users of parallel or repeated runs apart.
            user = Database.AddUser("cobjgen-" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose() => Database.DeleteUser(user);

        [Fact]
        public void CObjectGenerator_RefusesAWrongPassword()
        {
            var dir = PimToolsRun.NewFolder();

            var run = PimToolsRun.Run("command=CObjectGenerator", "user=" + user.Username, "password=falsch", "out=" + dir);

            Assert.NotEqual(0, run.ExitCode);
            Assert.Contains("Passwort falsch!", run.Output);
            // A refused login must leave the output folder empty.
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void JsonResponseTreeGenerator_PrintsTheNestedLists()
        {
            var run = PimToolsRun.Run("command=JsonResponseTreeGenerator");

            Assert.True(run.ExitCode == 0, run.Output);
            // '\r' is stripped so the check does not depend on line endings. Each nesting level is
            // indented by four spaces.
            Assert.Contains("Artikel\n╚═> merkmale: List/Array Merkmal\n╚═> variations: List/Array ArtikelVariation\n    ╚═> merkmale: List/Array Merkmal\n    ╚═> pictures: List/Array String\n", run.Output.Replace("\r", ""));
            Assert.Contains("Lieferant\n╚═> glns: List/Array GLN\n", run.Output.Replace("\r", ""));
        }

        [Fact]
        public void GetResponseGenerator_RequestsListsOfValueTypesAsPrimitives()
        {
            // The generators are reached by reflection. "A+B" is the reflection name of the nested
            // type B in A.
            var output = Write(writer => Invoke("GetResponseGenerator+FileWriter", "Generate", new[] { typeof(int) }, Definitions.GetField("CTypeMap").GetValue(null), writer));

            Assert.Contains("PimWebReceiver::GetPrimitiveListResponse<PIM_INT32_LIST>(", output);
            // A list of a value type must be requested as a primitive list, not through the
            // serializer.
            Assert.DoesNotContain("PIMSerializer::", output);
        }

        [Fact]
        public void URLGenerator_DeclaresNullableParametersWithTheirCType()
        {
            var controller = Activator.CreateInstance(Definitions.GetNestedType("RestApiControllerInfo"), "Test", null, Enum.ToObject(Definitions.GetNestedType("RestApiGlobalParams"), 0), null);
            // One nullable long and one nullable enum parameter.
            foreach (var param in new[] { ("id", typeof(long?)), ("size", typeof(ImageSize?)) })
            {
                controller.GetType().GetMethod("Add").Invoke(controller, new[] { Activator.CreateInstance(Definitions.GetNestedType("RestApiParamInfo"), param.Item1, param.Item2, null) });
            }

            var output = Write(writer => Invoke("URLGenerator", "WriteDeclaration", writer, controller, true, Definitions.GetField("CTypeMap").GetValue(null), 0));

            // The expected output shows long? declared as __int64 and ImageSize? as __int32.
            Assert.EndsWith("void __declspec(dllexport) PIM_URL_GENERATOR_TEST(char* buffer, int bufferLength, __int64 id, __int32 size)", output);
        }

        private static Type Definitions => Generator("CObjectGeneratorDefinitions");

        /// <summary>
        /// throwOnError true makes a renamed type fail here with an exception instead of returning
        /// null.
        /// </summary>
        private static Type Generator(string name) => typeof(de.BrileTia.PIM.Tools.PimTools).Assembly.GetType("de.BrileTia.PIM.Tools.CObjectGenerator." + name, true);

        /// <summary>Calls the generator's method (static, or on a new generator).</summary>
        private static void Invoke(string generator, string method, params object[] args)
        {
            var type = Generator(generator);
            var m = type.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            // Instance methods run on a new generator. The second argument also allows a
            // non-public parameterless constructor.
            m.Invoke(m.IsStatic ? null : Activator.CreateInstance(type, true), args);
        }

        private static string Write(Action<StreamWriter> write)
        {
            using (var stream = new MemoryStream())
            using (var writer = new StreamWriter(stream))
            {
                write(writer);
                // Flush first, or the buffered text is not yet in the stream. The writer's default
                // UTF-8 writes no BOM, so none appears in the result.
                writer.Flush();
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
