/*
 * Applies styles read from JSON to the components of a GameObject through reflection. The
 * constructor parses the JSON into a StyleContainer. ApplyStyleOnGameObject finds the named entry
 * and pairs each component on the object with the entry's component of the same type name. It then
 * writes each style value to a public field or property of that name, parsing the text into the
 * member's type. Fonts are matched by name against a list gathered once and shared statically.
 */
using System;
using System.Reflection;
using UnityEngine;
using Alvario.Modules.Core;

namespace Alvario.Modules.Styles
{
    public class StyleModule : UnityEngine.Object, IStyleModule
    {
        /// <summary>
        /// Filled on the first apply and reused by every later call.
        /// </summary>
        private static Font[] fonts;
        
        private StyleContainer styles;

        /// <summary>
        /// Parses the whole style set once; apply calls only read it.
        /// </summary>
        public StyleModule(string json)
        {
            styles = StyleContainer.Load(json);
        }

        public void ApplyStyleOnGameObject(string styleName, GameObject g, bool inEditor = false)
        {
            // Missing style data or an unknown style name throws here, unlike the per-value
            // failures below, which are only logged.
            if(styles == null) { throw new StyleException("Styles haven't been loaded!"); }
            StyleEntry entry = styles.Get(styleName);
            if(entry == null) { throw new StyleException("Style '"+styleName+"'couldn't be found! " + g.name); }

            if(fonts == null) { fonts = Resources.FindObjectsOfTypeAll<Font>(); }

            Array.ForEach(g.GetComponents(typeof(Component)), c => 
            {
                Type t = c.GetType();
                // Matching uses the runtime type's short name without its namespace, such as Text.
                StyleComponent styleComponent = entry.GetComponent(t.Name);
                if(styleComponent == null) { return;  }
                Array.ForEach(styleComponent.Values, v =>
                {
                    try
                    {
                        // A field is tried before a property; a name that is neither throws and is
                        // caught below.
                        FieldInfo f = t.GetField(v.Name);
                        if(SetFieldValue(f, c, v.Value)) { return; }

                        PropertyInfo p = t.GetProperty(v.Name);
                        if(SetPropertyValue(p, c, v.Value)) { return; }
                        
                        throw new StyleException("Unknown field or property! " + $"{v.Name} in {styleComponent.Type} from GameObject = {g.name}");
                    }
                    catch (Exception e)
                    {
                        // A failing value is logged and skipped, so the remaining values and
                        // components are still applied.
                        UnityEngine.Debug.LogWarning($"Unable to set '{v.Name}' for '{styleComponent.Type}' of GameObject '{g.name}'!\n{e}");
                    }
                });
            });
        }

        public void Dispose() { }

        public void OnGameInitialized() { }

        public void OnRegister() { }

        /// <summary>
        /// Returns false only for a null property, so the caller can report an unknown name;
        /// otherwise the text is parsed into the property's type and set, and unsupported types
        /// throw. bool and int parse with the current culture, float and double with the invariant
        /// culture.
        /// </summary>
        private static bool SetPropertyValue(PropertyInfo property, object gComponent, string value)
        {
            if (property != null)
            {
                if (property.PropertyType == typeof(string)) { property.SetValue(gComponent, value, null); }
                else if (property.PropertyType == typeof(bool)) { property.SetValue(gComponent, bool.Parse(value), null); }
                else if (property.PropertyType == typeof(int)) { property.SetValue(gComponent, int.Parse(value), null); }                              
                else if (property.PropertyType == typeof(float)) { property.SetValue(gComponent, float.Parse(value, System.Globalization.CultureInfo.InvariantCulture), null); }                             
                else if (property.PropertyType == typeof(double)) { property.SetValue(gComponent, double.Parse(value, System.Globalization.CultureInfo.InvariantCulture), null); }                             
                else if (property.PropertyType == typeof(Vector2)) { property.SetValue(gComponent, ParseVector2(value), null); }                           
                else if (property.PropertyType == typeof(Vector3)) { property.SetValue(gComponent, ParseVector3(value), null); }                            
                else if (property.PropertyType == typeof(Vector4)) { property.SetValue(gComponent, ParseVector4(value), null); }                           
                else if (property.PropertyType == typeof(Color)) { property.SetValue(gComponent, ParseColor(value), null); }                              
                else if (property.PropertyType == typeof(Font))
                {                                                
                    // When no font matches the name, nothing is set, but the method still returns
                    // true.
                    foreach (Font f in fonts)                       
                    {                                            
                        if (f.name == value)                        
                        {                                        
                            property.SetValue(gComponent, f, null); 
                            break;                               
                        }                                        
                    }                                            
                }
                else { throw new StyleException("unsupported property type! " + property.PropertyType.Name); }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works like SetPropertyValue but for fields, with the same type list, culture rules and
        /// font matching.
        /// </summary>
        private static bool SetFieldValue(FieldInfo field, object referenced, string value)
        {
            if (field != null)
            {
                if (field.FieldType == typeof(string)) { field.SetValue(referenced, value); }
                else if (field.FieldType == typeof(bool)) { field.SetValue(referenced, bool.Parse(value)); }
                else if (field.FieldType == typeof(int)) { field.SetValue(referenced, int.Parse(value)); }                              
                else if (field.FieldType == typeof(float)) { field.SetValue(referenced, float.Parse(value, System.Globalization.CultureInfo.InvariantCulture)); }                             
                else if (field.FieldType == typeof(double)) { field.SetValue(referenced, double.Parse(value, System.Globalization.CultureInfo.InvariantCulture)); }                             
                else if (field.FieldType == typeof(Vector2)) { field.SetValue(referenced, ParseVector2(value)); }                           
                else if (field.FieldType == typeof(Vector3)) { field.SetValue(referenced, ParseVector3(value)); }                            
                else if (field.FieldType == typeof(Vector4)) { field.SetValue(referenced, ParseVector4(value)); }                           
                else if (field.FieldType == typeof(Color)) { field.SetValue(referenced, ParseColor(value)); }                              
                else if (field.FieldType == typeof(Font))
                {                                                
                    foreach (Font f in fonts)                       
                    {                                            
                        if (f.name == value)                        
                        {                                        
                            field.SetValue(referenced, f); 
                            break;                               
                        }                                        
                    }                                            
                }
                else { throw new StyleException("unsupported field type! " + field.FieldType.Name); }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads four two-digit hex channels, alpha included, after dropping '#'. For example,
        /// #FF800080 gives r 1, g 128/255 ≈ 0.502, b 0 and a 128/255; fewer than eight digits
        /// throws from Substring.
        /// </summary>
        private static Color ParseColor(string input)
        {
            input = input.Replace("#", string.Empty).ToLower();
            return new Color(
                int.Parse(input.Substring(0, 2), System.Globalization.NumberStyles.HexNumber) / 255f, 
                int.Parse(input.Substring(2, 2), System.Globalization.NumberStyles.HexNumber) / 255f, 
                int.Parse(input.Substring(4, 2), System.Globalization.NumberStyles.HexNumber) / 255f, 
                int.Parse(input.Substring(6, 2), System.Globalization.NumberStyles.HexNumber) / 255f
                );
        }

        /// <summary>
        /// Strips parentheses and splits on commas, so "(1.5, 2)" gives (1.5, 2); with the
        /// invariant culture a comma cannot be a decimal point, and a wrong component count throws.
        /// </summary>
        private static Vector2 ParseVector2(string input)
        {
            input = input.Replace("(", string.Empty).Replace(")", string.Empty);
            string[] values = input.Split(',');
            if(values.Length != 2) { throw new StyleException("Invalid Vector2 string! " + input); }
            return new Vector2(float.Parse(values[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(values[1], System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Same rules as ParseVector2, with exactly three components.
        /// </summary>
        private static Vector3 ParseVector3(string input)
        {
            input = input.Replace("(", string.Empty).Replace(")", string.Empty);
            string[] values = input.Split(',');
            if(values.Length != 3) { throw new StyleException("Invalid Vector3 string! " + input); }
            return new Vector3(float.Parse(values[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(values[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(values[2], System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Same rules as ParseVector2, with exactly four components.
        /// </summary>
        private static Vector4 ParseVector4(string input)
        {
            input = input.Replace("(", string.Empty).Replace(")", string.Empty);
            string[] values = input.Split(',');
            if(values.Length != 4) { throw new StyleException("Invalid Vector4 string! " + input); }
            return new Vector4(float.Parse(values[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(values[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(values[2], System.Globalization.CultureInfo.InvariantCulture), float.Parse(values[3], System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Invokes the private static Cast&lt;T&gt; for a Type known only at runtime; the result is
        /// null when entity is not of that type, and MakeGenericMethod throws for value types
        /// because Cast requires a class.
        /// </summary>
        private object DynamicCast(object entity, Type to)
        {
            MethodInfo method = this.GetType().GetMethod("Cast", BindingFlags.NonPublic | BindingFlags.Static);
            MethodInfo generic = method.MakeGenericMethod(to);

            return generic.Invoke(entity, new object[] { entity });
        }

        private static T Cast<T>(object entity) where T : class
        {
            return entity as T;
        }
    }
}
