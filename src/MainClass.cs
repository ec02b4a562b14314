/*
 * Entry point; it hands control to the runner, whose loop reads and answers messages until it is
 * told to stop.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.Pkcs;
using System.Xml.Serialization;

namespace NativeDsqSignatureApp
{
    internal class MainClass
    {
        public static void Main(String[] args)
        {
			new NativeDsqSignatureAppRunner().Run();
        }
    }
}
