/*
 * Mutable bag of public fields describing a parameter: how it is displayed, its default, standby
 * and root expressions with their kinds, and its current value. Equality and hashing use only
 * name. As a result, Contains, IndexOf, Remove and hash-based collections treat two parameters
 * with the same name as the same one, whatever their other fields hold.
 */
namespace Talsarix.WebClient
{
    public class Parameter
    {
        public string @alias;

        public bool checkDescendents;

        public string checkedInStandby;

        public string componentDefine;

        public ComponentType? componentType;

        public object dataSource;

        public ParamExprType? defaultType;

        public string defaultValue;

        public string desc;

        public bool display;

        public string displayValue;

        public string id;

        public bool manual;

        public bool multSelect;

        public string name;

        public ParamType? paramType;

        public ParamValue paramValue;

        public ParamExprType? rootType;

        public string rootValue;

        public ParamExprType? standByType;

        public string standByValue;

        public DropDownTreeExtendType? treeExtType;

        public object type;

        public string value;

        /// <summary>
        /// 重写Equals方法，用以判断是否与指定对象相等，用于Find方法。 
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Parameter p = obj as Parameter;
            if (p == null)
            {
                return false;
            }

            // Names compare ordinally and case-sensitively, so "Year" and "year" differ. Two
            // parameters whose names are both null count as equal.
            return this.name == p.name;
        }

        /// <summary>
        /// 重写GetHashCode方法，必须重写此方法，用于获取此对象的哈希代码。 
        /// </summary>
        public override int GetHashCode()
        {
            // Agrees with Equals: equal names give equal hashes, and every null-named parameter
            // hashes to 0. Because name is a public field, changing it while the object is a
            // dictionary key or in a hash set leaves the object filed under its old hash.
            return name == null ? 0 : name.GetHashCode();
        }
    }
}
