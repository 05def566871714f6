/*
 * Gives an element's Type attribute, or its tag name when that attribute is absent or empty.
 */
using System;
using System.Xml;

namespace BelsaVo.Wf.Svg
{
    public static class XmlElementEx
    {
        public static string TypeOrName(this XmlElement xe)
        {
            String type = xe.GetAttribute("Type");
            return type == "" ? xe.Name : type;
        }
    }
}
