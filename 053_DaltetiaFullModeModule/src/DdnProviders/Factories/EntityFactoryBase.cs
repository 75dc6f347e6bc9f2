using Daltetia.Data;
using Daltetia.FullMode.Module.DdnProviders.Exceptions;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Daltetia.FullMode.Module.DdnProviders.Factories
{
    /// <summary>
    /// Base class for entity factories providing common helper methods.
    /// </summary>
    internal abstract class EntityFactoryBase : IEntityFactory
    {
        // Static caches for reflection lookups
        private static readonly Dictionary<Type, FieldInfo> ValueFieldCache = new Dictionary<Type, FieldInfo>();
        /// <summary>
        /// These caches are plain dictionaries shared across all factory instances, with no
        /// locking.
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo> ObjectNumberPropertyCache = new Dictionary<Type, PropertyInfo>();

        /// <inheritdoc />
        public abstract EntityBase CreateEntity(int objectNumber, DdnMethod method);

        /// <inheritdoc />
        public abstract bool CanHandle(int objectNumber, int methodIndex);

        #region Helper Methods

        /// <summary>
        /// Create an integer entity from the method parameter.
        /// </summary>
        /// <typeparam name="T">The entity type.</typeparam>
        /// <param name="objectNumber">The object number.</param>
        /// <param name="method">The method data.</param>
        /// <returns>The created entity.</returns>
        protected T CreateIntEntity<T>(uint objectNumber, DdnMethod method) where T : EntityBase, new()
        {
            ValidateMethod(method, nameof(method));
            
            try
            {
                T entity = new T();
                SetEntityObjectNumber(entity, objectNumber);
                // Parameter is a short, so integer values range from -32768 to 32767; a counter
                // above 32767 is read back as negative.
                SetEntityValue<T, int>(entity, method.Parameter);
                return entity;
            }
            catch (Exception ex)
            {
                throw new DdnFileException($"Failed to create integer entity of type {typeof(T).Name}", ex)
                    .WithEntityType(typeof(T))
                    .WithContext((int)objectNumber, method.Mindex);
            }
        }

        /// <summary>
        /// Create a boolean entity from the method parameter.
        /// </summary>
        /// <typeparam name="T">The entity type.</typeparam>
        /// <param name="objectNumber">The object number.</param>
        /// <param name="method">The method data.</param>
        /// <returns>The created entity.</returns>
        protected T CreateBoolEntity<T>(uint objectNumber, DdnMethod method) where T : EntityBase, new()
        {
            ValidateMethod(method, nameof(method));
            
            try
            {
                T entity = new T();
                SetEntityObjectNumber(entity, objectNumber);
                // Any non-zero parameter, including negative values, becomes true.
                SetEntityValue(entity, method.Parameter != 0);
                return entity;
            }
            catch (Exception ex)
            {
                throw new DdnFileException($"Failed to create boolean entity of type {typeof(T).Name}", ex)
                    .WithEntityType(typeof(T))
                    .WithContext((int)objectNumber, method.Mindex);
            }
        }

        /// <summary>
        /// Create a double entity with optional GARSANIX conversion.
        /// </summary>
        /// <typeparam name="T">The entity type.</typeparam>
        /// <param name="objectNumber">The object number.</param>
        /// <param name="method">The method data.</param>
        /// <param name="conversion">The conversion type to apply.</param>
        /// <returns>The created entity.</returns>
        protected T CreateDoubleEntity<T>(uint objectNumber, DdnMethod method, ConversionType conversion = ConversionType.None) where T : EntityBase, new()
        {
            ValidateMethod(method, nameof(method));
            
            try
            {
                T entity = new T();
                SetEntityObjectNumber(entity, objectNumber);
                
                // The conversion is applied before the field type is checked, so int fields
                // receive the rounded converted value, not the raw parameter.
                double value = ConvertGarsanixValue(method.Parameter, conversion);

                FieldInfo field = GetValueField<T>();
                // If the entity has no _value field, it is returned with only its object number
                // set.
                if (field != null)
                {
                    if (field.FieldType == typeof(double))
                    {
                        SetEntityValue(entity, value);
                    }
                    else if (field.FieldType == typeof(int))
                    {
                        // Math.Round uses banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4.
                        SetEntityValue(entity, (int)System.Math.Round(value));
                    }
                    else if (field.FieldType == typeof(float))
                    {
                        SetEntityValue(entity, (float)value);
                    }
                    else
                    {
                        DdnFileException exception = new DdnFileException("Unsupported field type for entity")
                            .WithEntityType(typeof(T))
                            .WithContext((int)objectNumber, method.Mindex);
                        exception.Data["FieldType"] = field.FieldType?.Name;
                        throw exception;
                    }
                }

                return entity;
            }
            catch (DdnFileException)
            {
                // This catch lets the unsupported-field-type exception pass through with its own
                // context instead of being wrapped again.
                throw;
            }
            catch (Exception ex)
            {
                throw new DdnFileException($"Failed to create double entity of type {typeof(T).Name}", ex)
                    .WithEntityType(typeof(T))
                    .WithContext((int)objectNumber, method.Mindex);
            }
        }

        /// <summary>
        /// Create a string entity from the blob data.
        /// </summary>
        /// <typeparam name="T">The entity type.</typeparam>
        /// <param name="objectNumber">The object number.</param>
        /// <param name="method">The method data.</param>
        /// <returns>The created entity.</returns>
        protected T CreateStringBlobEntity<T>(uint objectNumber, DdnMethod method) where T : EntityBase, new()
        {
            ValidateMethod(method, nameof(method));
            
            try
            {
                T entity = new T();
                SetEntityObjectNumber(entity, objectNumber);
                string value = ExtractStringFromBlob(method.Blob);
                SetEntityValue(entity, value);
                return entity;
            }
            catch (Exception ex)
            {
                throw new DdnFileException($"Failed to create string entity of type {typeof(T).Name}", ex)
                    .WithEntityType(typeof(T))
                    .WithContext((int)objectNumber, method.Mindex);
            }
        }

        /// <summary>
        /// Create a byte blob entity from the method blob.
        /// </summary>
        /// <typeparam name="T">The entity type.</typeparam>
        /// <param name="objectNumber">The object number.</param>
        /// <param name="method">The method data.</param>
        /// <returns>The created entity.</returns>
        protected T CreateByteBlobEntity<T>(uint objectNumber, DdnMethod method) where T : EntityBase, new()
        {
            ValidateMethod(method, nameof(method));
            
            try
            {
                T entity = new T();
                SetEntityObjectNumber(entity, objectNumber);
                // A null blob is stored as an empty array, so consumers never receive null from
                // this entity.
                SetEntityValue(entity, method.Blob ?? Array.Empty<byte>());
                return entity;
            }
            catch (Exception ex)
            {
                throw new DdnFileException($"Failed to create byte blob entity of type {typeof(T).Name}", ex)
                    .WithEntityType(typeof(T))
                    .WithContext((int)objectNumber, method.Mindex);
            }
        }

        /// <summary>
        /// Validate that a method is not null.
        /// </summary>
        /// <param name="method">The method to validate.</param>
        /// <param name="paramName">The parameter name for the exception.</param>
        private void ValidateMethod(DdnMethod method, string paramName)
        {
            if (method == null)
            {
                throw new ArgumentNullException(paramName);
            }
        }

        /// <summary>
        /// Extract a string from a blob, stopping at the first null byte.
        /// </summary>
        private string ExtractStringFromBlob(byte[] blob)
        {
            // A null or empty blob yields an empty string.
            if (blob == null || blob.Length == 0)
            {
                return string.Empty;
            }

            StringBuilder result = new StringBuilder(blob.Length);
            for (int i = 0; i < blob.Length; i++)
            {
                if (blob[i] == 0)
                {
                    break;
                }
                // Each byte is cast directly to a char, which maps it to the Latin-1 range, as in
                // password decoding.
                result.Append((char)blob[i]);
            }

            return result.ToString();
        }

        /// <summary>
        /// Convert GARSANIX value to engineering units based on conversion type.
        /// </summary>
        private double ConvertGarsanixValue(short garsanixValue, ConversionType conversion)
        {
            switch (conversion)
            {
                case ConversionType.Type1Log:
                    // Logarithmic scale of 4000 steps per decade: a value of 4000 gives 10, 0
                    // gives 1, and -4000 gives 0.1. The result is always positive.
                    return System.Math.Pow(10, garsanixValue / 4000.0);

                case ConversionType.Type2Linear:
                    // Linear scale of 200 steps per unit: 5000 gives 25.0, and -200 gives -1.0.
                    return garsanixValue / 200.0;

                case ConversionType.Type3Hertz:
                    return ConvertToHertz(garsanixValue);

                default:
                    // ConversionType.None and any unlisted value pass the raw parameter through
                    // unchanged.
                    return garsanixValue;
            }
        }

        /// <summary>
        /// Convert GARSANIX value to Hertz (legacy type 3).
        /// </summary>
        private double ConvertToHertz(short garsanixValue)
        {
            // Same log curve centred on 1000 Hz: 0 gives 1000 Hz, 4000 gives 10000 Hz, and -8000
            // gives 10 Hz.
            double hertz = 1000.0 * System.Math.Pow(10, garsanixValue / 4000.0);
            // Values below 100 Hz keep one decimal place (10.0); values from 100 Hz up are rounded
            // to whole hertz.
            return hertz < 100 ? System.Math.Round(hertz, 1) : System.Math.Round(hertz);
        }

        #endregion

        #region Reflection Helpers

        /// <summary>
        /// Get the _value field from an entity using cached reflection.
        /// </summary>
        private FieldInfo GetValueField<T>() where T : EntityBase
        {
            Type type = typeof(T);
            if (!ValueFieldCache.TryGetValue(type, out FieldInfo cachedField))
            {
                // The field is looked up by the exact name "_value" on the type itself; a private
                // field declared only on a base class is not found this way.
                cachedField = type.GetField("_value",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                // A missing field is not cached, so the reflection lookup is repeated on every
                // call for that type.
                if (cachedField != null)
                {
                    ValueFieldCache[type] = cachedField;
                }
            }
            return cachedField;
        }

        /// <summary>
        /// Set the ObjectNumber on an entity using cached reflection.
        /// </summary>
        private void SetEntityObjectNumber(EntityBase entity, uint objectNumber)
        {
            if (entity == null) return;

            Type type = entity.GetType();
            if (!ObjectNumberPropertyCache.TryGetValue(type, out PropertyInfo cachedProp))
            {
                // GetProperty throws AmbiguousMatchException if more than one public property is
                // named ObjectNumber.
                cachedProp = type.GetProperty("ObjectNumber");
                if (cachedProp != null)
                {
                    ObjectNumberPropertyCache[type] = cachedProp;
                }
            }

            // A read-only or missing ObjectNumber is skipped silently. The value is passed as
            // uint, so SetValue throws if the property has a different type.
            if (cachedProp != null && cachedProp.CanWrite)
            {
                cachedProp.SetValue(entity, objectNumber);
            }
        }

        /// <summary>
        /// Set the value on an entity using cached reflection.
        /// </summary>
        private void SetEntityValue<TEntity, TValue>(TEntity entity, TValue value) where TEntity : EntityBase
        {
            FieldInfo field = GetValueField<TEntity>();
            if (field != null)
            {
                // FieldInfo.SetValue throws ArgumentException when the value type does not match
                // the field type; the calling Create method wraps that error.
                field.SetValue(entity, value);
            }
        }

        #endregion
    }
}
