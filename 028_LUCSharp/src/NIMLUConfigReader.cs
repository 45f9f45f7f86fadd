/*
 * Loads an XML config file and builds an NIMLUConfig from it. The java-home text under the root's
 * NIM-JNI-LU element becomes JavaHome. The text of each java-vm-args child becomes one VM
 * argument, followed by one extra argument that carries the config location.
 */
using System;
using System.Xml;

namespace LUCSharp
{
	public class NIMLUConfigReader
	{
		private XmlDocument configDoc;
		public XmlDocument ConfigDoc
		{
			get
			{
				if (configDoc == null)
				{
					configDoc = new XmlDocument();
				}
				return configDoc;
			}
			set { configDoc = value; }
		}
		public NIMLUConfigReader()
		{
		}
		private void loadDocument(string configURL)
		{
			try
			{
				ConfigDoc.Load(configURL);
			}
			catch (System.Exception ex)	
			{
				throw ex;
			}
		}

		public NIMLUConfig Read(string configURL)
		{
			try
			{
				loadDocument(configURL);
				XmlElement docElement = ConfigDoc.DocumentElement;
				// If an element is absent the indexer yields null, so the next lookup fails with
				// an exception.
				XmlNode nimLUConfigNode = docElement["NIM-JNI-LU"];
				XmlNode configJavaArgs = nimLUConfigNode["java-vm-args"];
				NIMLUConfig javaVMArgsWithJavaHome = new NIMLUConfig();
				javaVMArgsWithJavaHome.JavaHome = nimLUConfigNode["java-home"].InnerText;
				// One slot more than the child count: with three arguments the array gets four
				// entries, the last being -Dnim.config= plus the URL.
				javaVMArgsWithJavaHome.ArgsArray = new string[configJavaArgs.ChildNodes.Count + 1];
				for (int i = 0; i < configJavaArgs.ChildNodes.Count; i++)
				{
					javaVMArgsWithJavaHome.ArgsArray[i] = configJavaArgs.ChildNodes[i].InnerText;
				}
				javaVMArgsWithJavaHome.ArgsArray[javaVMArgsWithJavaHome.ArgsArray.Length - 1] = "-Dnim.config=" + configURL;
				return javaVMArgsWithJavaHome;
			}
			catch (System.Exception ex)
			{
				throw ex;
			}
		}
	}
}
