// Stand-in for the report server's data (the real server cannot be had here): users, licence facts,
// the catalogue and the documents kept on it, read from the JSON files in the data folder.
//
// Data folder:
//   users.json    [{name, alias, password, mustChangePassword, functions:[function id]}]
//   server.json   {package:{name,version,date}, licenseInfo:{type,licensee,authorizedUsers,sessionCount,
//                 reportCount,mobile}, licenses:[name], functions:[{id,name,alias,desc,systemId}],
//                 update:{version,file,changelog}}
//   catalog.json  tree of elements {id, name, alias, desc, type, owner?, hiddenInBrowse?, extended?,
//                 children:[...]}; a document element also has document:{orgname, title, lines:[text]}
//                 from which its file is made at first start.
//   reports.json  {<report element id>: {params:[{id, name, alias, componentType, componentDefine?, field, multSelect,
//                 defaultValue, defaultDisplay, standBy:[[value, display]]}], fields:[{id, alias, type}],
//                 rows:[[cell per field]], chart?:{type, category, value, width, height}, sheetField?}}
//                 (a spreadsheet report's workbook has a sheet per value of its sheetField, else one sheet).
//                 A row belongs to a report's answer when, for each parameter with a field, the
//                 parameter's value is empty or "All" or (comma-separated when multSelect) holds the
//                 row's value in that field.
// Store folder (elements made or changed at run time): <id>.json the element with pid, <id>.file the
// document's bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ReportServer
{
    public class DataStore
    {
        private readonly object sync = new object();
        private readonly Dictionary<string, JObject> elements = new Dictionary<string, JObject>();
        private readonly Dictionary<string, List<string>> children = new Dictionary<string, List<string>>();

        public JArray Users { get; private set; }
        public JObject ServerInfo { get; private set; }
        public JObject Reports { get; private set; }
        public string DataDir { get; private set; }
        public string StoreDir { get; private set; }

        public DataStore(string dataDir, string storeDir)
        {
            DataDir = dataDir;
            StoreDir = storeDir;
            Directory.CreateDirectory(storeDir);
            Users = JArray.Parse(File.ReadAllText(Path.Combine(dataDir, "users.json")));
            ServerInfo = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "server.json")));
            Reports = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "reports.json")));
            AddTree(JArray.Parse(File.ReadAllText(Path.Combine(dataDir, "catalog.json"))), null);
            foreach (string file in Directory.GetFiles(storeDir, "*.json").OrderBy(f => File.GetLastWriteTimeUtc(f)))
            {
                Put(JObject.Parse(File.ReadAllText(file)));
            }
            foreach (JObject e in elements.Values.ToList())
            {
                JObject doc = e["document"] as JObject;
                if (doc != null && !File.Exists(FilePath((string)e["id"])))
                {
                    File.WriteAllBytes(FilePath((string)e["id"]), SampleDocs.Make((string)doc["orgname"], (string)doc["title"], doc["lines"].ToObject<string[]>()));
                }
            }
        }

        private void AddTree(JArray nodes, string pid)
        {
            foreach (JObject node in nodes)
            {
                JObject e = (JObject)node.DeepClone();
                e.Remove("children");
                e["pid"] = pid;
                Put(e);
                if (node["children"] is JArray sub)
                {
                    AddTree(sub, (string)e["id"]);
                }
            }
        }

        private void Put(JObject e)
        {
            string id = (string)e["id"];
            if (!elements.ContainsKey(id))
            {
                string key = (string)e["pid"] ?? "";
                if (!children.TryGetValue(key, out List<string> list))
                {
                    children[key] = list = new List<string>();
                }
                list.Add(id);
            }
            elements[id] = e;
        }

        public JObject FindUser(string name)
        {
            return Users.OfType<JObject>().FirstOrDefault(u => (string)u["name"] == name);
        }

        public string FilePath(string id)
        {
            return Path.Combine(StoreDir, id + ".file");
        }

        /// <summary>The element as the user sees it, or null when it is missing or not the user's.</summary>
        public JObject Get(string id, string user)
        {
            lock (sync)
            {
                JObject e;
                if (id == null || !elements.TryGetValue(id, out e))
                {
                    return null;
                }
                for (JObject p = e; p != null; p = elements.TryGetValue((string)p["pid"] ?? "", out JObject parent) ? parent : null)
                {
                    string owner = (string)p["owner"];
                    if (owner != null && owner != user)
                    {
                        return null;
                    }
                }
                return e;
            }
        }

        /// <summary>Visible children of a parent (null: the roots), as the client reads them.</summary>
        public JArray Children(string pid, string user)
        {
            lock (sync)
            {
                var result = new JArray();
                if (children.TryGetValue(pid ?? "", out List<string> ids))
                {
                    foreach (string id in ids)
                    {
                        JObject e = Get(id, user);
                        if (e != null && (bool?)e["hiddenInBrowse"] != true)
                        {
                            result.Add(ToClient(e));
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>The fields of ICatalogElement, computed from the stored element.</summary>
        public JObject ToClient(JObject e)
        {
            lock (sync)
            {
                string id = (string)e["id"];
                string pid = (string)e["pid"];
                JToken ext = e["extended"];
                var c = new JObject
                {
                    ["id"] = id,
                    ["name"] = e["name"],
                    ["alias"] = e["alias"] ?? e["name"],
                    ["desc"] = e["desc"] ?? "",
                    ["type"] = e["type"],
                    ["pid"] = pid,
                    ["extended"] = ext == null ? "{}" : ext.Type == JTokenType.String ? (string)ext : ext.ToString(Formatting.None),
                    ["author"] = e["author"] ?? "admin",
                    ["createdDate"] = e["createdDate"] ?? "",
                    ["order"] = children[pid ?? ""].IndexOf(id),
                    ["hasChild"] = children.ContainsKey(id) && children[id].Count > 0,
                    ["detectChild"] = false,
                    ["hiddenInBrowse"] = (bool?)e["hiddenInBrowse"] ?? false,
                };
                return c;
            }
        }

        /// <summary>Adds or replaces an element and keeps it in the store folder.</summary>
        public void Save(JObject e, byte[] file)
        {
            lock (sync)
            {
                string id = (string)e["id"];
                if (file != null)
                {
                    File.WriteAllBytes(FilePath(id), file);
                }
                File.WriteAllText(Path.Combine(StoreDir, id + ".json"), e.ToString());
                Put(e);
            }
        }

        public static string NewId()
        {
            return "I" + Guid.NewGuid().ToString("N");
        }
    }
}
