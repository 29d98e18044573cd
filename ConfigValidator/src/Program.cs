/*
 * Validates the XML file named by the first command-line argument against an XSD, gathers every
 * schema message into one string, and prints a valid or invalid verdict; any exception, such as a
 * missing argument or unreadable file, is printed instead.
 */
using System;
using System.Xml.Schema;
using System.Xml.Linq;

namespace ConfigValidator
{
    class Program
    {
        // Filename of the XSD that describes a .NET config file.
        static string _xsdFileName = "DotNetConfig472.xsd";

        static void Main(string[] args)
        {
            try
            {
                if (args.Length < 1)
                {
                    throw new Exception("Please include name of file to validate.");
                }
                string validateThisFile = args[0];

                // Build schema source.
                XmlSchemaSet schemas = new XmlSchemaSet();
                // The relative file name resolves against the current working directory; a null
                // target namespace takes the schema's own targetNamespace.
                schemas.Add(null, _xsdFileName);

                // Load whole XML document.
                XDocument doc = XDocument.Load(validateThisFile);

                // Validate.
                string validationMessage = string.Empty;
                // Appending in the handler rather than throwing lets validation continue past the
                // first error, so all messages are reported.
                doc.Validate(schemas, delegate (object sender, ValidationEventArgs e)
                {
                    validationMessage += e.Message + Environment.NewLine;
                });
                // The handler ignores severity, so a warning alone also marks the file invalid.
                if (validationMessage == string.Empty)
                {
                    Console.WriteLine("Config file is valid.");
                }
                else
                {
                    Console.WriteLine("Config file is invalid! {0}", validationMessage);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error validating config file! : {0}", ex.Message);
            }
        }
    }
}
