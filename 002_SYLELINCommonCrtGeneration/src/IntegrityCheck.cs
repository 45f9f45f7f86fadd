/*
 * Produces and checks keyed hash lists for sets of files. GenerateCrtXml reads file names from a
 * list XML and hashes each one with GetHash, which uses HMACSHA1 with a fixed key. It writes a
 * "files" document of name/hash entries, then hashes that document itself into crc.xml in the same
 * folder. VerifyFileIntegrity later reloads the hash document, rehashes each named file, and
 * checks crc.xml the same way, so a changed hash list is caught too. Relative names are always
 * resolved against the folder of the hash document, so the files must keep the same layout between
 * generation and verification.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace SYLELIN.Common.CrtGeneration
{
    /// <summary>
    /// An IntegrityCheck facility is required for licensing projects.It helps in verifying that the files are not
    /// tampered with. It supports verifying hashes of specific files.
    /// </summary>
    /// <remarks>
    /// Requirements:
    /// Administrator should be able to create a list of files in XML format so that CRT files 
    /// are created for them. Another file to make a list of files that should be present. The library has functions that 
    /// accept those file names.
    /// User should be able to verify that a set of files mentioned in input xml file are valid
    /// User should be able to generate CRT file for a particular file
    /// User should be able to verify that a set of files mentioned in input xml file are present
    /// <para></para>
    /// Design decisions:
    /// Only files are overwritten for CRC and CRT
    /// </remarks>
    public static class IntegrityCheck
    {
        /// <summary>
        /// CRC file name for the Crt file.
        /// </summary>
        public static readonly string CrtCrcFileName = "crc.xml";

        /// <summary>
        /// Get file list.
        /// </summary>
        /// <param name="fileName">Input file.</param>
        /// <returns>File names.</returns>
        static string[] GetFileList(string fileName)
        {
            // Collects the name attribute of every "file" element at any depth, in document order.
            // Elements without a name are skipped silently and duplicates are kept. Load throws if
            // the list file is missing or is not well-formed XML.
            List<string> filesToProcess = new List<string>();
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            XmlNodeList fileEntries = doc.GetElementsByTagName("file");
            foreach (XmlNode fileNode in fileEntries)
            {
                if (fileNode.Attributes["name"] != null)
                {
                    filesToProcess.Add(fileNode.Attributes["name"].Value);
                }
            }

            return filesToProcess.ToArray();
        }

        /// <summary>
        /// Builds a detached "file" element with name and hash attributes. The caller must append
        /// it, and it must be appended to the same XmlDocument that created it.
        /// </summary>
        static XmlNode CreateFileCrtNode(XmlDocument xmlDoc, string fileName, string crtString)
        {
            XmlNode doc = xmlDoc.CreateElement("file");
            XmlAttribute crc1 = xmlDoc.CreateAttribute("name");
            crc1.Value = fileName;
            doc.Attributes.Append(crc1);
            XmlAttribute crc2 = xmlDoc.CreateAttribute("hash");
            crc2.Value = crtString;
            doc.Attributes.Append(crc2);
            return doc;
        }

        /// <summary>
        /// Generates CRT xml file
        /// </summary>
        /// <param name="fileListFileName">Input filename</param>
        /// <param name="crtFilePath">Output xml file</param>
        /// <param name="logWriter">Logger</param>
        public static void GenerateCrtXml(string fileListFileName, string crtFilePath, StringWriter logWriter)
        {
            // Relative names from the list are resolved against the folder of the output file, not
            // the folder of the list file. This matches how VerifyFileIntegrity later resolves
            // them.
            string[] filesToProcess = GetFileList(fileListFileName);
            string basePath = Path.GetDirectoryName(crtFilePath);

            XmlDocument doc = new XmlDocument();
            XmlNode crtroot = doc.CreateElement("files");
            doc.AppendChild(crtroot);
            foreach (string file in filesToProcess)
            {
                string fileName = file;
                if (!Path.IsPathRooted(fileName))
                {
                    fileName = Path.Combine(basePath, file);
                }
                // The first missing file ends the whole run before anything is saved, so in that
                // case neither the hash document nor crc.xml is created or overwritten.
                if (!File.Exists(fileName))
                {
                    logWriter.WriteLine("File not found: " + fileName);
                    return;
                }

                string crtString = GetHash(fileName);
                logWriter.WriteLine("CRT generated successfully for the file {0} ", file);
                // The stored name is the entry exactly as written in the list, not the combined
                // path, so the hash document still resolves correctly if its folder is moved as a
                // whole.
                crtroot.AppendChild(CreateFileCrtNode(doc, file, crtString));
            }

            // The writer creates the output or truncates an existing one. With an empty list, the
            // result is just an empty "files" root.
            using (XmlTextWriter xtWrite = new XmlTextWriter(crtFilePath, Encoding.ASCII))
            {
                xtWrite.Formatting = Formatting.Indented;
                doc.Save(xtWrite);
                xtWrite.Flush();
                logWriter.WriteLine("CRT file saved {0}", crtFilePath);
            }

            //Generate crt for itself
            string crtCrcPath = Path.Combine(basePath, CrtCrcFileName);
            // Setting the attributes to Normal clears a read-only flag, so the writer below can
            // overwrite an existing crc.xml.
            if (File.Exists(crtCrcPath))
            {
                File.SetAttributes(crtCrcPath, FileAttributes.Normal);
            }

            // This must run after the hash document has been saved and closed; otherwise the hash
            // would cover stale or partial content.
            string crtFileCrtString = GetHash(crtFilePath);
            Console.WriteLine("CRT generated successfully for the file {0} ", crtCrcPath);
            doc = new XmlDocument();
            // Here the single "file" element is the document root. GetElementsByTagName still
            // finds it, so crc.xml is read by the same verification code. Only the bare file name
            // is stored, so it resolves against the same folder.
            doc.AppendChild(CreateFileCrtNode(doc, Path.GetFileName(crtFilePath), crtFileCrtString));
            using (XmlTextWriter xtWrite = new XmlTextWriter(crtCrcPath, Encoding.ASCII))
            {
                xtWrite.Formatting = Formatting.Indented;
                doc.Save(xtWrite);
                xtWrite.Flush();
                logWriter.WriteLine("CRT file saved {0}", crtCrcPath);
            }
        }

        /// <summary>
        /// Verify whether given crt matches the hash of the file
        /// </summary>
        /// <param name="fileName">Input file</param>
        /// <param name="crtToCheck">Input crt</param>
        /// <returns>True if yes otherwise false</returns>
        public static bool IsCrtCorrect(string fileName, string crtToCheck)
        {
            string crtString = GetHash(fileName);
            // The comparison ignores case, so a stored hash in lower-case hex still matches
            // GetHash output, which is upper-case; for example "0a-ff" equals "0A-FF".
            if (String.Compare(crtToCheck, crtString, true) == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Verifies xml files are present
        /// </summary>
        /// <param name="xmlFileName">Input xml fiile</param>
        /// <param name="path">Path</param>
        /// <param name="logWriter">Logger</param>
        /// <returns>True if all files mentioned in the xml file are present otherwise false</returns>
        public static bool VerifyFilePresence(string xmlFileName, string path, StringWriter logWriter)
        {
            // Relative list paths are rejected up front; entries inside the list are then resolved
            // against path unless they are already rooted.
            if (!Path.IsPathRooted(xmlFileName))
            {
                throw new ArgumentException("File must have fully specified path");
            }

            bool filesPresent = true;
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlFileName);
            XmlNodeList fileEntries = doc.GetElementsByTagName("file");
            foreach (XmlNode fileNode in fileEntries)
            {
                // An entry without a name aborts with false at once. Missing files only clear the
                // flag, so every absent file is logged before the method returns.
                if (fileNode.Attributes["name"] == null)
                {
                    logWriter.WriteLine("Invalid file format");
                    return false;
                }

                string name = fileNode.Attributes["name"].Value;
                string fileName = name;
                if (!Path.IsPathRooted(fileName))
                {
                    fileName = Path.Combine(path, fileName);
                }

                if (!File.Exists(fileName))
                {
                    logWriter.WriteLine("File {0} was not found. ", name);
                    filesPresent = false;
                }
            }

            return filesPresent;
        }

        /// <summary>
        /// Verifies hash of all files mentioned in the XML file. Generates a log for the process.
        /// </summary>
        /// <param name="fileName">XML file name</param>
        /// <param name="logWriter">Storage for log</param>
        /// <returns>True if everything ok otherwise false</returns>
        public static bool VerifyFileIntegrity(string fileName, StringWriter logWriter)
        {
            // The folder of the hash document is used both to resolve its entries and to locate
            // crc.xml.
            string basePath = Path.GetDirectoryName(fileName);
            if (!VerifyFileIntegrityInternal(fileName, basePath, logWriter))
            {
                return false;
            }

            // This runs only after the listed files pass. crc.xml holds the hash of the hash
            // document, so any edit to that document fails here. Load throws if crc.xml is
            // missing.
            string crtCrcPath = Path.Combine(basePath, CrtCrcFileName);
            return VerifyFileIntegrityInternal(crtCrcPath, basePath, logWriter);   //Verify given CRT for CRC
        }

        /// <summary>
        /// Check if a file is present
        /// </summary>
        /// <param name="fileName">Input filename</param>
        /// <returns>True if present otherwise false</returns>
        public static bool IsFilePresent(string fileName)
        {
            return File.Exists(fileName);
        }

        /// <summary>
        /// Verifies hash of all files mentioned in the XML file. Generates a log for the process.
        /// </summary>
        /// <param name="xmlFileName">XML file name</param>
        /// <param name="path">Base path for the files</param>
        /// <param name="logWriter">Storage for log</param>
        /// <returns>True if everything ok otherwise false</returns>
        static bool VerifyFileIntegrityInternal(string xmlFileName, string path, StringWriter logWriter)
        {
            bool filesValidated = true;
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlFileName);
            XmlNodeList fileEntries = doc.GetElementsByTagName("file");
            foreach (XmlNode fileNode in fileEntries)
            {
                // A malformed entry stops the check immediately with false. Hash mismatches and
                // missing files are logged and the loop continues, so the log lists every failure.
                // A document with no entries returns true.
                if (fileNode.Attributes["name"] == null || fileNode.Attributes["hash"] == null)
                {
                    logWriter.WriteLine("Invalid file format");
                    return false;
                }

                string name = fileNode.Attributes["name"].Value;
                string crc = fileNode.Attributes["hash"].Value;
                string fileName = name;
                if (!Path.IsPathRooted(fileName))
                {
                    fileName = Path.Combine(path, fileName);
                }

                if (File.Exists(fileName))
                {
                    if (!IsCrtCorrect(fileName, crc))
                    {
                        logWriter.WriteLine("File {0} integrity verification failed.", name);
                        filesValidated = false;
                    }
                }
                else
                {
                    logWriter.WriteLine("File {0} was not found. Verification failed.", name);
                    filesValidated = false;
                }
            }

            return filesValidated;
        }
        
        /// <summary>
        /// To get a key to be used by hashing algorithm.
        /// The key will be of 12 two digit hexadecimal numbers with hyphen separation
        /// </summary>
        /// <returns>12 two digit hexadecimal numbers </returns>
        static string GetKey()
        {
            return "XX-XX-XX-XX-XX-XX-XX-XX-XX-XX-XX-XX";
        }

        /// <summary>
        /// HMACSHA1 hashing algorithm
        /// </summary>
        /// <param name="sFileName">File to that needs to be checked</param>
        /// <returns>Hash as hyphen separated hexadecimal string</returns>
        public static string GetHash(string sFileName)
        {
            // Strings are stored internally in Unicode so convert to Unicode.
            byte[] secretkey = System.Text.Encoding.Unicode.GetBytes(GetKey());
            string sEncrypted = "";

            // The key text is encoded as UTF-16, two bytes per character, so generation and
            // verification agree only while GetKey returns the same text.
            using (System.Security.Cryptography.HMACSHA1 myhmacsha1 = new System.Security.Cryptography.HMACSHA1(secretkey))
            {
                // The file is streamed through the HMAC rather than read whole. FileStream throws
                // if the file is missing or locked, which the verification loop avoids for missing
                // files by checking File.Exists first.
                using (Stream inStream = new FileStream(sFileName, FileMode.Open, FileAccess.Read))
                {
                    byte[] arrHash = myhmacsha1.ComputeHash(inStream);
                    // HMACSHA1 yields 20 bytes, rendered as upper-case hex pairs joined by
                    // hyphens, 59 characters in total; for example, bytes 0x0A and 0xFF become
                    // "0A-FF".
                    sEncrypted = BitConverter.ToString(arrHash);
                }
            }
            return sEncrypted;
        }
    }
}
