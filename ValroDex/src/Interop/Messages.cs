/*
 * Turns broker messages into XML text and back. A MESSAGE root carries the message type, message
 * id and target id as attributes, and each parameter becomes a PARAM child tagged with a type name
 * and its ToString value. Decoding reads these back, in their original order, as null,
 * PlaceHolder, uint, int or IntPtr, Guid, bool or string objects. CommonName shortens type names
 * for interface requests.
 */
using System;
using System.Collections;
using System.Xml;

namespace ValroDex.Interop
{
	public class Messages
	{
		private Messages(){}

		// Broker commands, lower case because ProcessBroker matches them after ToLower().
		public const string Close = "close";
		public const string InterfaceRequested = "interfacerequested";

		/// <summary>
		/// For example, typeof(System.Collections.ArrayList) gives ArrayList. For an
		/// assembly-qualified string such as A.B.C, Lib, the text before the first comma is split
		/// on dots and C is kept.
		/// </summary>
		public static string CommonName(Type type)
		{
			return CommonName(type.ToString());
		}
		public static string CommonName(string typeStr)
		{
			string[] strTokens = typeStr.Split(new char[]{','});
			string[] words = strTokens[0].Split(new char[]{'.'});
			return words[words.Length-1];
		}


		//
		// The following methods should never need modification() !!!!!!
		//

		public static string EncodeMessage(MessageType messageType, Guid messageId, Guid targetId, params object[] objects)
		{
			// Types outside the checked list fall back to the string tag with their ToString text,
			// so they decode as strings. An IntPtr is tagged int, so an IntPtr of 5 comes back
			// from DecodeMessage as int 5, not as an IntPtr.
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("MESSAGE");
			doc.AppendChild(root);
			root.SetAttribute("type", messageType.ToString());
			root.SetAttribute("messageId", messageId.ToString());
			root.SetAttribute("targetId", targetId.ToString());

			string strType;
			if (objects != null)
			{
				XmlElement param;
				foreach (object o in objects)
				{
					param = doc.CreateElement("PARAM");

					if (o == null)
						strType = "null";
					else if (o is PlaceHolder)
					{
						strType = "placeholder";
						param.SetAttribute("placeholdertype", ((PlaceHolder)o).PlaceHolderType);
					}
					else if (o is uint)
						strType = "uint";
					else if (o is int || o is IntPtr)
						strType = "int";
					else if (o is Guid)
						strType = "guid";
					else if (o is bool)
						strType = "bool";
					else
						strType = "string";


					param.SetAttribute("type", strType);
					

					if (o == null)
						param.SetAttribute("value", "null");
					else
						param.SetAttribute("value", o.ToString());

					doc.DocumentElement.AppendChild(param);
				}
			}

			return doc.OuterXml;
		}

		public static void DecodeMessage(string messageStr, out MessageType messageType, out Guid messageId, out Guid targetId, out object[] objects)
		{
			// If the type, messageId or targetId attribute, or an attribute a PARAM needs, is
			// missing, the indexer returns null and the .Value access throws. Child nodes not
			// named PARAM, compared case-insensitively, are skipped.
			ArrayList objList = new ArrayList();

			XmlDocument doc = new XmlDocument();
			// With no resolver, loading doesn't resolve external resources referenced by the text.
			doc.XmlResolver = null;
			doc.LoadXml(messageStr);

			// decode root data
			messageType = (MessageType)Enum.Parse(typeof(MessageType),doc.DocumentElement.Attributes["type"].Value,true);
			messageId = new Guid(doc.DocumentElement.Attributes["messageId"].Value);
			targetId = new Guid(doc.DocumentElement.Attributes["targetId"].Value);
			
			XmlElement param;
			string valType;
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				if (String.Compare(node.Name,"PARAM",true) == 0)
				{
					param = (XmlElement)node;
					valType = param.Attributes["type"].Value.ToLower();

					switch(valType)
					{
						case "null":
							objList.Add(null);
							break;
						case "placeholder":
							objList.Add(new PlaceHolder(param.Attributes["placeholdertype"].Value,param.Attributes["value"].Value));
							break;
						case "uint":
							objList.Add(Convert.ToUInt32(param.Attributes["value"].Value));
							break;
						case "int":
							// The value is parsed as 64-bit first: 70000 fits Int32 and yields an
							// int, while 5000000000 is larger than Int32.MaxValue and becomes an
							// IntPtr.
							long intVal = Convert.ToInt64(param.Attributes["value"].Value);
							if (intVal >= Int32.MinValue && intVal <= Int32.MaxValue)
								objList.Add((int)intVal);
							else
								objList.Add(new IntPtr(intVal));
							break;
						case "guid":
							objList.Add(new Guid(param.Attributes["value"].Value));
							break;
						case "bool":
							objList.Add(Convert.ToBoolean(param.Attributes["value"].Value));
							break;
						// Any other tag, the string tag included, yields the raw value text.
						default:
							objList.Add(param.Attributes["value"].Value);
							break;
					}
				}
			}

			// assign to array
			objects = (object [])objList.ToArray(typeof(object));
		}
	}

	/// <summary>
	/// Pairs an object with the short name of its runtime type; a null argument throws at GetType.
	/// </summary>
	public class ObjectParameter
	{
		internal object _paramObj;
		internal string _typeIs;

		public ObjectParameter(object parameterObject)
		{
			_paramObj = parameterObject;
			_typeIs = Messages.CommonName(_paramObj.GetType());
		}

		public object ParameterizedObject
		{
			get
			{
				return _paramObj;
			}
		}

		public string ObjectType
		{
			get
			{
				return _typeIs;
			}
		}
	}

}
