/*
 * Keeps key=value settings in memory, backed by a text file whose path is remembered from the last
 * reload or Save call. Construction loads that file, or creates an empty one if it is missing.
 * get, set and remove work only on the in-memory dictionary, and nothing reaches disk until Save
 * is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace CWSTransApp {
    [SuppressMessage("ReSharper", "EmptyGeneralCatchClause")]
    public class PropertyFile {

        /// <summary>
        /// Maps each key to its trimmed value, and is replaced wholesale by each reload.
        /// </summary>
        private Dictionary<string, string> list;
        private string filename;

        public PropertyFile(string file) {
            reload(file);
        }
			  
	  
        /// <summary>
        /// Returns defValue only when the key is absent; a key that is present with an empty value
        /// still returns the empty string.
        /// </summary>
        public string get(string field, string defValue) {
            if(get(field) == null) {
                return (defValue);
            } 
			
            return (get(field));
        }

	
        public string get(string field) {
            if(!list.ContainsKey(field)) {
                return (null);
            }
		
            return (list[field]);
        }

				
        /// <summary>
        /// Stores value.ToString(), adding the key or overwriting an existing one.
        /// </summary>
        public void set(string field, object value) {
            if(!list.ContainsKey(field)) {
                list.Add(field, value.ToString());
            } else {
                list[field] = value.ToString();
            }
        }

		
        public void remove(string field) {
            if(list.ContainsKey(field)) {
                list.Remove(field);
            }
        }

	
        public void Save() {
            Save(filename);
        }

		
        public void Save(string filename) {
            this.filename = filename;

            if(!System.IO.File.Exists(filename)) { 
                System.IO.File.Create(filename).Dispose();
            } 

            // Rewrites the whole file and leaves out entries whose value is null, empty or
            // whitespace, so a key set to "" disappears after the next Save and reload.
            using(StreamWriter file = new StreamWriter(filename)) {
                foreach(string prop in list.Keys.ToArray()) { 
                    if(!String.IsNullOrWhiteSpace(list[prop])) {
                        file.WriteLine(prop + "=" + list[prop]);
                    }
                }
            }
        }


        public void reload() {
            reload(filename);
        }

		
        public void reload(string filename) {
            this.filename = filename;
            list = new Dictionary<string, string>();

            if(System.IO.File.Exists(filename)) { 
                loadFromFile(filename);
            } else { 
                System.IO.File.Create(filename).Dispose();
            }
        }

		
        private void loadFromFile(string file) {
            // Skips blank lines, lines starting with ;, # or ', and lines with no =.
            foreach(string line in System.IO.File.ReadAllLines(file)) {
                if((String.IsNullOrEmpty(line)) ||
                    (line.StartsWith(";")) ||
                    (line.StartsWith("#")) ||
                    (line.StartsWith("'")) ||
                    (!line.Contains('='))) {
                    continue;
                }

                // Splits at the first = only, so for a=b=c the key is a and the value is b=c.
                int index = line.IndexOf('=');
                string prop = line.Substring(0, index).Trim();
                string value = line.Substring(index + 1).Trim();

                // Strips one matching pair of surrounding quotes, so name = "x y" gives x y.
                if(value.Length > 1 && ((value.StartsWith("\"") && value.EndsWith("\"")) || (value.StartsWith("'") && value.EndsWith("'")))) {
                    value = value.Substring(1, value.Length - 2);
                }

                // Drops anything from the first tab on, after the quotes are stripped, so
                // v<tab>note becomes v.
                if((index = value.IndexOf('\t')) != -1) {
                    value = value.Substring(0, index);
                }

                // Add throws on a repeated key and the catch discards that line, so the first
                // occurrence in the file wins.
                try {
                    list.Add(prop, value);
                } catch { }
            }
        }
    }
}
