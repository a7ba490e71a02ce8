/*
 * Wraps any object so Unity's serializer can store it as a type name plus a string form of its
 * value. Before serialization, primitives and strings are written with ToString and every other
 * value goes through JsonUtility.ToJson. After deserialization, the type is resolved from the
 * stored name and the value is rebuilt by parsing or by JsonUtility.FromJson. The wrapped object
 * is never serialized directly, so it exists only after construction or after OnAfterDeserialize
 * has run.
 */
using System;
using Logger = UnityEngine.Debug;
using UnityEngine;

namespace Json
{
   [Serializable]
   public sealed class Jsonable : IJSon, ISerializationCallbackReceiver
   {
      [HideInInspector, SerializeField]
      private string type;

      /// <summary>
      /// Cached Type that is not serialized, so it is null after deserialization until
      /// ReferencedType first resolves it from the stored name.
      /// </summary>
      [NonSerialized, HideInInspector]
      private Type referencedType;

      [SerializeField]
      private string content;

      [NonSerialized]
      private object myObject;

      public Jsonable(object item)
      {
         if (item == null)
         {
            throw new JsonException("Null is not valid!");
         }

         this.Object = item;
         this.ReferencedType = item.GetType();
      }

      public Type ReferencedType
      {
         get
         {
            if (this.referencedType == null)
            {
               // Resolved on first access when only the serialized name has survived; Type.GetType
               // returns null if no type by that name is found.
               this.referencedType = Type.GetType(this.type);
            }
            return this.referencedType;
         }
         private set
         {
            this.referencedType = value;
            // Keeps the serialized name in step with the cached Type, so both forms agree from the
            // constructor onward.
            this.type = this.referencedType.ToString();
         }
      }

      public object Object
      {
         get
         {
            return this.myObject;
         }
         private set
         {
            this.myObject = value;
         }
      }

      public void OnBeforeSerialize()
      {
         // Rewrites content from the current object on every serialization pass, so later changes
         // to the object are captured.
         this.content = this.GetJsonString();
      }

      private string GetJsonString()
      {
         // JsonUtility serializes the fields of an object, so a bare value such as the int 42 is
         // stored as the plain text 42 instead.
         if (ReferencedType.IsPrimitive || ReferencedType.Equals(typeof(string)))
         {
            return this.Object.ToString();
         }
         return JsonUtility.ToJson(this.myObject);
      }

      public void OnAfterDeserialize()
      {
         // Uses the same test as GetJsonString, so each value is read back the way it was written.
         if (ReferencedType.IsPrimitive || ReferencedType.Equals(typeof(string)))
         {
            // TypeCode selects the matching Parse call; for example, a float written as 1.5 is
            // restored through the Single case as 1.5f.
            switch (Type.GetTypeCode(ReferencedType))
            {
               case TypeCode.Empty:
                  this.myObject = null;
                  break;
               case TypeCode.DBNull:
                  this.myObject = DBNull.Value;
                  break;
               case TypeCode.Boolean:
                  this.myObject = bool.Parse(this.content);
                  break;
               case TypeCode.Char:
                  this.myObject = char.Parse(this.content);
                  break;
               case TypeCode.SByte:
                  this.myObject = sbyte.Parse(this.content);
                  break;
               case TypeCode.Byte:
                  this.myObject = byte.Parse(this.content);
                  break;
               case TypeCode.Int16:
                  this.myObject = short.Parse(this.content);
                  break;
               case TypeCode.UInt16:
                  this.myObject = ushort.Parse(this.content);
                  break;
               case TypeCode.Int32:
                  this.myObject = int.Parse(this.content);
                  break;
               case TypeCode.UInt32:
                  this.myObject = uint.Parse(this.content);
                  break;
               case TypeCode.Int64:
                  this.myObject = long.Parse(this.content);
                  break;
               case TypeCode.UInt64:
                  this.myObject = ulong.Parse(this.content);
                  break;
               case TypeCode.Single:
                  this.myObject = float.Parse(this.content);
                  break;
               case TypeCode.Double:
                  this.myObject = double.Parse(this.content);
                  break;
               case TypeCode.Decimal:
                  this.myObject = decimal.Parse(this.content);
                  break;
               case TypeCode.DateTime:
                  this.myObject = DateTime.Parse(this.content);
                  break;
               case TypeCode.String:
                  this.myObject = this.content.ToString();
                  break;
               // Primitive types with no case of their own, such as IntPtr, leave myObject
               // unchanged.
               default:
                  break;
            }
         }
         else
         {
            // Non-primitive values are rebuilt as a new instance of the resolved type from the
            // JSON text.
            this.myObject = JsonUtility.FromJson(this.content, ReferencedType);
         }
      }
   }
}
