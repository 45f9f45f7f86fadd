/*
 * Reads and writes objects as whole XML files, as binary files, or as one element inside a shared
 * XML file. The XML methods build their serializer from the object's runtime type rather than from
 * T, so callers pass an existing instance, and the load methods replace it through the ref
 * parameter. SerializeNode stores an object as an element named after its type, replacing the
 * first such element or adding one, and DeserializeNode reads that same element back. Binary
 * loading goes through SavedTypesBinder, which limits the types the formatter may build.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

namespace SYLELIN.Utility
{
    public class Xml
    {
        #region load
        /// <summary>
        /// obj must be non-null because its runtime type, not T, picks the XmlSerializer; for
        /// example, a T of object holding a Settings instance reads a Settings document.
        /// </summary>
        public static void Load<T>(string fileName, ref T obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            var serializer = new System.Xml.Serialization.XmlSerializer(obj.GetType());

            using (TextReader reader = new StreamReader(fileName))
            {
                obj = (T) serializer.Deserialize(reader);
            }
        }

        public static void LoadBinary<T>(string fileName, ref T obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                var bf = new BinaryFormatter();
                // The allowed types come from obj's runtime type, so the file must hold that type
                // or one reachable from its fields, or reading stops with a
                // SerializationException.
                bf.Binder = new SavedTypesBinder(obj.GetType());
                obj = (T) bf.Deserialize(stream);
            }
        }

        public static void DeserializeNode<T>(string filename, ref T obj)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            string nodename = obj.GetType().Name;
            // GetElementsByTagName searches only descendants of the root, so a file whose root is
            // itself <Settings> is caught by the fallback below.
            XmlNodeList nodelist = doc.DocumentElement.GetElementsByTagName(nodename);
            XmlNode node = null;
            if (nodelist.Count > 0)
            {
                node = nodelist[0];
            }
            if (node == null && doc.DocumentElement.Name == nodename)
            {
                node = doc.DocumentElement;
            }

            // When no element matches, obj is left unchanged and no exception is raised.
            if (node != null)
            {
                using (var stream = new MemoryStream())
                {
                    XmlSerializer serializer = new XmlSerializer(obj.GetType());

                    // Copying the node into its own document gives the serializer a standalone
                    // root element to read.
                    XmlDocument newDoc = new XmlDocument();
                    newDoc.AppendChild(newDoc.ImportNode(node, true));
                    newDoc.Save(stream);
                    stream.Position = 0;

                    using (var reader = XmlReader.Create(stream))
                    {
                        obj = (T) serializer.Deserialize(reader);
                        return;
                    }
                }
            }
        }
        #endregion load

        #region save
        public static void Save<T>(string fileName, T obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // Create the directory if it does not exist
            var path = Path.GetDirectoryName(fileName);
            // GetDirectoryName gives an empty string for a bare name such as "a.xml", meaning the
            // current directory, so there is nothing to create.
            if(!(path.Length.Equals(0)) && !(Directory.Exists(path)))
            {
                Directory.CreateDirectory(path);
            }

            XmlSerializer serializer = new XmlSerializer(obj.GetType());

            using (TextWriter textWriter = new StreamWriter(fileName))
            {
                serializer.Serialize(textWriter, obj);
            }
        }
        public static void SaveBinary<T>(string fileName, T obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // FileMode.Create truncates an existing file before writing.
            using (FileStream writer = new FileStream(fileName, FileMode.Create))
            {
                var bf = new BinaryFormatter();
                bf.Serialize(writer, obj);
            }
        }

        public static void SerializeNode<T>(string filename, T obj)
        {
            XmlDocument objxmldoc = new XmlDocument();
            XmlNode CurrentNode = null, newnode = null;
            string nodename = obj.GetType().Name;


            // When the file is missing, objxmldoc stays empty, and the new element becomes the
            // root at the append step below.
            if (File.Exists(filename))
            {
                objxmldoc.Load(filename);
                XmlNodeList nodelist = objxmldoc.DocumentElement.GetElementsByTagName(nodename);
                if (nodelist.Count > 0)
                {
                    CurrentNode = nodelist[0];
                }
                if (CurrentNode == null && objxmldoc.DocumentElement.Name == nodename)
                {
                    CurrentNode = objxmldoc.DocumentElement;
                }
            }

            using (var stream = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(obj.GetType());
                serializer.Serialize(stream, obj);
                stream.Position = 0;

                XmlDocument doc = new XmlDocument();
                // Reparsing and taking DocumentElement drops the XML declaration. ImportNode is
                // needed because a node from one XmlDocument cannot be inserted into another.
                doc.Load(stream);

                newnode = (XmlNode)objxmldoc.ImportNode(doc.DocumentElement, true);
            }

            if (CurrentNode != null && newnode != null)
            {
                // Only the first matching element is replaced; any later elements with the same
                // name remain.
                CurrentNode.ParentNode.ReplaceChild(newnode, CurrentNode);
                objxmldoc.Save(filename);
            }
            else if (CurrentNode == null && newnode != null)
            {
                if (objxmldoc.DocumentElement != null)
                {
                    objxmldoc.DocumentElement.AppendChild(newnode);
                }
                else
                {
                    objxmldoc.AppendChild(newnode);
                }
                objxmldoc.Save(filename);
            }
        }
        #endregion save

        /// <summary>
        /// Lets the binary loader build only the object's own type and the types its fields hold, so a
        /// changed file cannot make it create any other type.
        /// </summary>
        private sealed class SavedTypesBinder : SerializationBinder
        {
            private readonly HashSet<Type> _types = new HashSet<Type>();

            public SavedTypesBinder(Type type)
            {
                Add(type);
            }

            private void Add(Type type)
            {
                // HashSet.Add returns false for a type already seen, which ends the recursion for
                // self-referencing types such as a node class with a field of its own type.
                if (type == null || !_types.Add(type)) return;
                Add(type.GetElementType());
                foreach (Type argument in type.GetGenericArguments()) Add(argument);
                // Walking BaseType with DeclaredOnly also collects the private fields of base
                // classes, which GetFields on the derived type alone would not return.
                for (Type declaring = type; declaring != null; declaring = declaring.BaseType)
                {
                    foreach (FieldInfo field in declaring.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        Add(field.FieldType);
                    }
                }
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Type.GetType returns null when the name cannot be resolved, and such a type is
                // refused like any other type outside the set.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !_types.Contains(type))
                {
                    throw new SerializationException("The file holds a type that the loaded object does not: " + typeName);
                }
                return type;
            }
        }
    }
}
