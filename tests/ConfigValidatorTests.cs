/*
 * Runs ConfigValidator.exe under Mono on config files written to temporary paths and checks its
 * exact console output. There are three cases: a config using only standard sections is reported
 * valid, a config with two mistakes gets one "invalid" message naming both, and a call with no
 * file name gets an error.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class ConfigValidatorTests
    {
        // The schema resolves against the working directory, so the validator runs in the output folder.
        static string Validate(params string[] args)
        {
            return Runner.Mono(Runner.Here, "ConfigValidator.exe", args);
        }

        static string ConfigFile(string xml)
        {
            // GetTempFileName creates an empty file with a unique name, and WriteAllText then
            // replaces its contents with the XML.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, xml);
            return path;
        }

        [Fact]
        public void PlainAppConfigIsValid()
        {
            string output = Validate(ConfigFile(@"<configuration>
  <appSettings><add key=""EnableDelete"" value=""true"" /></appSettings>
  <connectionStrings><add name=""Main"" connectionString=""Server=.;Database=Main"" /></connectionStrings>
  <startup><supportedRuntime version=""v4.0"" sku="".NETFramework,Version=v4.7.2"" /></startup>
  <system.web><compilation debug=""true"" /></system.web>
</configuration>"));

            // The output is compared whole, trailing newline included, so any extra printed line
            // makes this fail.
            Assert.Equal("Config file is valid." + Environment.NewLine, output);
        }

        [Fact]
        public void EveryErrorIsPrintedInOneMessage()
        {
            string output = Validate(ConfigFile(
                @"<configuration><appSettings><add key=""EnableDelete"" valeu=""true"" /><setting /></appSettings></configuration>"));

            Assert.StartsWith("Config file is invalid! ", output);
            // The misspelled attribute and the unknown element must both appear, so validation
            // must not stop at the first error.
            Assert.Contains("'valeu'", output);
            Assert.Contains("'setting'", output);
        }

        [Fact]
        public void MissingFileNameIsReported()
        {
            // With no arguments, mono gets only the program path.
            Assert.Equal("Error validating config file! : Please include name of file to validate." + Environment.NewLine, Validate());
        }
    }
}
