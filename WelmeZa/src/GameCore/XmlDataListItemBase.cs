/*
 * Contract for items filled from XmlNodeList nodes: a file name, clearing of types, and separate
 * reads of types and data using an Infos object.
 */
using System.Xml;

namespace WelmeZa.GameCore
{
	public interface XmlDataListItemBase
	{
		string GetFileName();

		void ClearTypes();
		void ReadTypes(XmlNodeList nodes, Infos infosClass, bool isAddedType);
		void ReadData(XmlNodeList nodes, Infos infosClass, bool isAddedData);
	}
}
