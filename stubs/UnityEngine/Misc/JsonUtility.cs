// Stand-in for the Unity engine: JsonUtility, through System.Text.Json (public and [SerializeField] fields, as Unity's serializer picks them)
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine {
	public static class JsonUtility {
		const int MaxDepth = 10;

		public static string ToJson(object obj) {
			return ToJson(obj, false);
		}

		public static string ToJson(object obj, bool prettyPrint) {
			if (obj == null) {
				return "";
			}
			using (MemoryStream stream = new MemoryStream()) {
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4 })) {
					WriteObject(writer, obj, 0);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite) {
			if (objectToOverwrite == null) {
				throw new ArgumentNullException("objectToOverwrite");
			}
			if (string.IsNullOrEmpty(json)) {
				return;
			}
			JsonDocument document;
			try {
				document = JsonDocument.Parse(json);
			} catch (JsonException e) {
				throw new ArgumentException("JSON parse error: " + e.Message);
			}
			using (document) {
				if (document.RootElement.ValueKind != JsonValueKind.Object) {
					throw new ArgumentException("JSON must represent an object type.");
				}
				ReadFields(document.RootElement, objectToOverwrite);
			}
		}

		// The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized].
		static IEnumerable<FieldInfo> Fields(Type type) {
			List<Type> chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) {
				if (t.Namespace == "UnityEngine" && typeof(Object).IsAssignableFrom(t)) {
					break;
				}
				chain.Insert(0, t);
			}
			foreach (Type t in chain) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsNotSerialized) {
						continue;
					}
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) {
						continue;
					}
					if (Serializable(f.FieldType)) {
						yield return f;
					}
				}
			}
		}

		static bool Serializable(Type type) {
			if (type.IsPrimitive || type == typeof(string) || type.IsEnum) {
				return true;
			}
			if (type.IsArray) {
				return type.GetArrayRank() == 1 && Serializable(type.GetElementType());
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				return Serializable(type.GetGenericArguments()[0]);
			}
			// Fields of UnityEngine.Object types are left out of the JSON, where Unity writes them
			// as an instanceID.
			if (typeof(Object).IsAssignableFrom(type)) {
				return false;
			}
			return type.IsSerializable && !type.IsGenericType && !type.IsAbstract;
		}

		static Type ElementType(Type type) {
			return type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
		}

		static object Create(Type type) {
			if (type.IsValueType) {
				return Activator.CreateInstance(type);
			}
			ConstructorInfo ctor = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault(c => c.GetParameters().All(p => p.IsOptional));
			if (ctor != null) {
				return ctor.Invoke(ctor.GetParameters().Select(p => p.DefaultValue).ToArray());
			}
			return RuntimeHelpers.GetUninitializedObject(type);
		}

		static void WriteObject(Utf8JsonWriter writer, object obj, int depth) {
			writer.WriteStartObject();
			if (depth <= MaxDepth) {
				foreach (FieldInfo f in Fields(obj.GetType())) {
					writer.WritePropertyName(f.Name);
					WriteValue(writer, f.FieldType, f.GetValue(obj), depth + 1);
				}
			}
			writer.WriteEndObject();
		}

		static void WriteValue(Utf8JsonWriter writer, Type type, object value, int depth) {
			if (type == typeof(string)) {
				writer.WriteStringValue((string)value ?? "");
			} else if (type == typeof(bool)) {
				writer.WriteBooleanValue((bool)value);
			} else if (type == typeof(float)) {
				// System.Text.Json writes a whole float such as 1 as 1, where Unity writes 1.0;
				// ReadValue parses either to the same value.
				writer.WriteNumberValue((float)value);
			} else if (type == typeof(double)) {
				writer.WriteNumberValue((double)value);
			} else if (type == typeof(char)) {
				writer.WriteNumberValue((char)value);
			} else if (type == typeof(ulong)) {
				writer.WriteNumberValue((ulong)value);
			} else if (type.IsPrimitive || type.IsEnum) {
				writer.WriteNumberValue(Convert.ToInt64(value));
			} else if (type.IsArray || type.IsGenericType) {
				Type element = ElementType(type);
				writer.WriteStartArray();
				if (value != null) {
					foreach (object item in (IEnumerable)value) {
						WriteValue(writer, element, item, depth);
					}
				}
				writer.WriteEndArray();
			} else {
				WriteObject(writer, value ?? Create(type), depth);
			}
		}

		static void ReadFields(JsonElement element, object target) {
			foreach (FieldInfo f in Fields(target.GetType())) {
				JsonElement value;
				if (!element.TryGetProperty(f.Name, out value)) {
					continue;
				}
				object current = f.GetValue(target);
				object read = ReadValue(value, f.FieldType, current);
				if (read != null || !f.FieldType.IsValueType) {
					f.SetValue(target, read);
				}
			}
		}

		// Null for a value that does not fit the field's type: the field keeps what it had.
		static object ReadValue(JsonElement value, Type type, object current) {
			switch (value.ValueKind) {
				case JsonValueKind.String:
					return type == typeof(string) ? value.GetString() : current;
				case JsonValueKind.True:
				case JsonValueKind.False:
					return type == typeof(bool) ? (object)value.GetBoolean() : current;
				case JsonValueKind.Number:
					if (type == typeof(float) || type == typeof(double) || type == typeof(decimal)) {
						return Convert.ChangeType(value.GetDouble(), type);
					}
					if (type.IsPrimitive && type != typeof(bool) || type.IsEnum) {
						long number = value.TryGetInt64(out long whole) ? whole : (long)value.GetDouble();
						return type.IsEnum ? Enum.ToObject(type, number) : Convert.ChangeType(number, type);
					}
					return current;
				case JsonValueKind.Array:
					if (!type.IsArray && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))) {
						return current;
					}
					Type elementType = ElementType(type);
					IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
					foreach (JsonElement item in value.EnumerateArray()) {
						items.Add(ReadValue(item, elementType, null) ?? Default(elementType));
					}
					if (!type.IsArray) {
						return items;
					}
					Array array = Array.CreateInstance(elementType, items.Count);
					items.CopyTo(array, 0);
					return array;
				case JsonValueKind.Object:
					if (type.IsPrimitive || type == typeof(string) || type.IsEnum || type.IsArray || type.IsGenericType) {
						return current;
					}
					object obj = current ?? Create(type);
					ReadFields(value, obj);
					return obj;
				default:
					return current;
			}
		}

		static object Default(Type type) {
			if (type == typeof(string)) {
				return "";
			}
			return type.IsValueType ? Activator.CreateInstance(type) : Create(type);
		}
	}
}
