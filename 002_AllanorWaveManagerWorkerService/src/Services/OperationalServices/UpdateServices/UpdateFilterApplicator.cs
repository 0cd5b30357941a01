/*
 * Turns a list of typed filter conditions into one LINQ predicate and applies it to an IQueryable
 * source. GetFilteredItems walks the filters in order: each key is turned into a model property
 * name through GetModelPropretyName and the three lookup tables, the string value is typed by
 * ConvertConstant, and the operator picks the comparison expression. Every comparison body is
 * built on one shared parameter and folded left into a single predicate. That predicate is passed
 * to Where, so the source is not enumerated here.
 */
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Enums;
using System.Linq.Expressions;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices;

/// <summary>
///     Construct an expression for filtering an IQueryable data source according to 
///     a certain set filtering criteria.
/// </summary>
public static class UpdateFilterApplicator
{
    /// <summary>
    /// Maps each wireless element filter key to a property name on the model. The names must match
    /// public properties of TModel exactly, since Expression.Property and GetProperty look them up
    /// by name.
    /// </summary>
    private static readonly Dictionary<EUpdateWirelessElementFilterKey, string> WirelessElementFilterKey2ModelPropertyNames = new() {
        { EUpdateWirelessElementFilterKey.Id,                   "Id"                },
        { EUpdateWirelessElementFilterKey.State,                "State"             },
        { EUpdateWirelessElementFilterKey.ProductId,            "ProductId"         },
        { EUpdateWirelessElementFilterKey.Name,                 "Name"              },
        { EUpdateWirelessElementFilterKey.Label,                "Label"             },
        { EUpdateWirelessElementFilterKey.Band,                 "Band"              },
        { EUpdateWirelessElementFilterKey.WiFiMode,             "WiFiMode"          },
        { EUpdateWirelessElementFilterKey.ChannelWidth,         "ChannelWidth"      },
        { EUpdateWirelessElementFilterKey.PrimaryChannel,       "PrimaryChannel"    }
    };
    /// <summary>
    /// Same mapping for wireless interface filter keys, used when TFilterKeyEnum is
    /// EUpdateWirelessInterfaceFilterKey.
    /// </summary>
    private static readonly Dictionary<EUpdateWirelessInterfaceFilterKey, string> WirelessInterfaceFilterKey2ModelPropertyNames = new() {
        { EUpdateWirelessInterfaceFilterKey.Id,                     "Id"                     },
        { EUpdateWirelessInterfaceFilterKey.ProductId,              "ProductId"              },
        { EUpdateWirelessInterfaceFilterKey.Name,                   "Name"                   },
        { EUpdateWirelessInterfaceFilterKey.WirelessElementName,    "WirelessElementName"    },
        { EUpdateWirelessInterfaceFilterKey.Role,                   "Role"                   },
        { EUpdateWirelessInterfaceFilterKey.Ssid,                   "Ssid"                   },
        { EUpdateWirelessInterfaceFilterKey.SecurityMode,           "SecurityMode"           },
        { EUpdateWirelessInterfaceFilterKey.WirelessElementLabel,   "WirelessElementLabel"   }
    };
    /// <summary>
    /// Same mapping for network interface filter keys, used when TFilterKeyEnum is
    /// EUpdateNetworkInterfaceFilterKey.
    /// </summary>
    private static readonly Dictionary<EUpdateNetworkInterfaceFilterKey, string> NetworkInterfaceFilterKey2ModelPropertyNames = new() {
        { EUpdateNetworkInterfaceFilterKey.Id,          "Id"         },
        { EUpdateNetworkInterfaceFilterKey.State,       "State"      },
        { EUpdateNetworkInterfaceFilterKey.ProductId,   "ProductId"  },
        { EUpdateNetworkInterfaceFilterKey.Name,        "Name"       },
        { EUpdateNetworkInterfaceFilterKey.Label,       "Label"      },
        { EUpdateNetworkInterfaceFilterKey.IPv4Mode,    "IPv4Mode"   },
        { EUpdateNetworkInterfaceFilterKey.IPv4Address, "IPv4Address"},
        { EUpdateNetworkInterfaceFilterKey.IPv6Mode,    "IPv6Mode"   },
        { EUpdateNetworkInterfaceFilterKey.IPv6Address, "IPv6Address"}
    };

    /// <summary>
    ///     The entry point for filtering over an IQueryable source with a set of filter conditions.
    /// </summary>
    /// <typeparam name="TFilterKeyEnum">
    ///     The types of filters contained in <paramref name="filters"/>.
    /// </typeparam>
    /// <typeparam name="TModel">
    ///     The class type of the data entity.
    /// </typeparam>
    /// <param name="sourceItems">
    ///     The IQueryable item that represents the source data set to filter over.
    /// </param>
    /// <param name="filters">
    ///     The condition expressions to be applied over <paramref name="sourceItems"/>.
    ///     If null or empty, <paramref name="sourceItems"/> is returned.
    ///     </param>
    /// <param name="filterLogicalOperator">
    ///     Specifies the logical operator to apply to filters.
    /// </param>
    /// <returns>
    ///     The filtered item.
    /// </returns>
    /// <exception cref="ArgumentException"> If the filter is invalid per its type.</exception>
    public static IQueryable<TModel> GetFilteredItems<TFilterKeyEnum, TModel>(IQueryable<TModel> sourceItems, List<TUpdateFilter<TFilterKeyEnum>>? filters, EUpdateFilterLogicalOperator filterLogicalOperator)
        where TFilterKeyEnum : Enum
        where TModel : class
    {
        // With no filters no Where is added, so the caller gets the unfiltered query back.
        if (filters == null || !filters.Any())
            return sourceItems;

        // Declare parameter experssion based on the data entity class type
        ParameterExpression parameter = Expression.Parameter(typeof(TModel), "x");
        // Stays null until the first filter's body is stored. After that, each later body is
        // joined onto it.
        Expression? combinedExpression = null;

       // Build filter expression for each filter condition
       foreach (var filter in filters)
        {
            Expression? filterExpression = null;

            // Converts the enum key to its underlying integer. GetModelPropretyName casts that
            // integer back to the concrete enum to use as the dictionary key.
            int propertyKey = Convert.ToInt32(filter.Key);
            string propertyName = GetModelPropretyName<TFilterKeyEnum>(propertyKey);

            // An empty name means TFilterKeyEnum is not one of the three mapped enums. A null name
            // means the key has no entry in its table. Both fall through to the invalid-key
            // exception.
            if (!string.IsNullOrEmpty(propertyName))
            {
                // Find the corresponding field of the filter from the data entity model
                if (Expression.Property(parameter, propertyName) is MemberExpression property)
                {
                    // Reads the property's declared type so the filter string can be parsed into a
                    // value of that same type. Expression.Equal and the other binary builders need
                    // both operands to have matching types.
                    Type? propertyType = typeof(TModel).GetProperty(propertyName)?.PropertyType;
                    if (propertyType == null)
                        throw new ArgumentException($"Property '{propertyName}' not found in type {typeof(TModel)}.");

                    // The returned object's runtime type is the property type. Expression.Constant
                    // therefore produces a constant typed to match the property.
                    object? processedValue = ConvertConstant(filter.Value, propertyType);
               
                    switch (filter.ConditionalOperator)
                    {
                        case EUpdateFilterConditionalOperator.Equals:
                        // The client's network interface filters send Or: each compares its key with its value, the
                        // request's logical operator joins them.
                        case EUpdateFilterConditionalOperator.Or:
                            filterExpression = Expression.Equal(Expression.Property(parameter, propertyName), Expression.Constant(processedValue));
                            break;
                        case EUpdateFilterConditionalOperator.EqualsIgnoreCase:
                            // For string properties this calls the static string.Equals with
                            // OrdinalIgnoreCase, so "WAN" matches "wan". For any other type it
                            // falls back to plain equality.
                            filterExpression = propertyType == typeof(string)
                                ? Expression.Call(typeof(string), nameof(string.Equals), null, Expression.Property(parameter, propertyName), Expression.Constant(processedValue), Expression.Constant(StringComparison.OrdinalIgnoreCase))
                                : Expression.Equal(Expression.Property(parameter, propertyName), Expression.Constant(processedValue));
                            break;
                        case EUpdateFilterConditionalOperator.NotEquals:
                            filterExpression = Expression.NotEqual(Expression.Property(parameter, propertyName), Expression.Constant(processedValue));
                            break;
                        case EUpdateFilterConditionalOperator.Contains:
                            // Looks up an instance method named Contains on the property's type
                            // whose argument fits the constant's type. For a string property this
                            // is string.Contains(string). If the type has no such method,
                            // Expression.Call throws.
                            filterExpression = Expression.Call(
                                Expression.Property(parameter, propertyName),
                                "Contains",
                                null,
                                Expression.Constant(processedValue)
                            );
                            break;
                        case EUpdateFilterConditionalOperator.GreaterThan:
                            // The property type must support the greater-than comparison, as int
                            // and DateTime do. Expression.GreaterThan throws for string.
                            filterExpression = Expression.GreaterThan(Expression.Property(parameter, propertyName), Expression.Constant(processedValue));
                            break;
                        case EUpdateFilterConditionalOperator.LessThan:
                            filterExpression = Expression.LessThan(Expression.Property(parameter, propertyName), Expression.Constant(processedValue));
                            break;
                        default:
                            // Any operator not handled above is rejected. The query is never built
                            // with a partial predicate.
                            throw new ArgumentException("Invalid filter operator: " + filter.ConditionalOperator.ToString());
                    }
                }       
            }
            else
            {
                // The message shows the integer form of the key, for example 42 for an enum value
                // with no table entry.
                throw new ArgumentException("Invalid filter key: " + propertyKey.ToString());
            }      

            // The lambda is built only to take its Body. Its parameter is the shared one, so the
            // body can be reused in the combined predicate.
            Expression<Func<TModel, bool>> lambda = Expression.Lambda<Func<TModel, bool>>(filterExpression!, parameter);
            if (combinedExpression == null )
            {
                combinedExpression = lambda.Body;
            }
            else
            {
                // Folds left in list order. With And, filters A, B and C give (A AndAlso B)
                // AndAlso C. Any other logical operator joins them with Expression.Or.
                combinedExpression = 
                    (filterLogicalOperator == EUpdateFilterLogicalOperator.And)
                        ? Expression.AndAlso(combinedExpression, lambda.Body)
                        : Expression.Or(combinedExpression, lambda.Body);
            }
        }

        // combinedExpression is non-null here: the list held at least one filter, and every filter
        // either produced a body or threw.
        Expression<Func<TModel, bool>> finalLambda = Expression.Lambda<Func<TModel, bool>>(combinedExpression!, parameter);
        return sourceItems.Where(finalLambda);
    }

    /// <summary>
    /// Picks the lookup table from the generic enum type. For an unmapped type it returns the empty
    /// string. For a missing key it returns null, because TryGetValue sets the out value to its
    /// default.
    /// </summary>
    private static string GetModelPropretyName<TFilterKeyEnum>(int proprety) where TFilterKeyEnum : Enum
    {
        string? value = string.Empty;
        if (typeof(TFilterKeyEnum) == typeof(EUpdateWirelessElementFilterKey))
        {
            WirelessElementFilterKey2ModelPropertyNames.TryGetValue((EUpdateWirelessElementFilterKey)proprety, out value);
        } else if (typeof(TFilterKeyEnum) == typeof(EUpdateWirelessInterfaceFilterKey))
        {
            WirelessInterfaceFilterKey2ModelPropertyNames.TryGetValue((EUpdateWirelessInterfaceFilterKey)proprety, out value);
        } else if (typeof(TFilterKeyEnum) == typeof(EUpdateNetworkInterfaceFilterKey))
        {
            NetworkInterfaceFilterKey2ModelPropertyNames.TryGetValue((EUpdateNetworkInterfaceFilterKey)proprety, out value);
        }

        return value!;
    }

    // Converts the filter's string value to the appropriate type based on the model's property type.
    private static object? ConvertConstant(string value, Type targetType)
    {
        // Only int, string, DateTime and enum property types are accepted. A nullable type such as
        // int? is not equal to typeof(int), so it reaches the exception. int.Parse and
        // DateTime.Parse throw on text they cannot read.
        if (targetType == typeof(int))
            return int.Parse(value);
        if (targetType == typeof(string))
            return value;
        if (targetType == typeof(DateTime))
            return DateTime.Parse(value);
        // Enums are parsed from their name or value
        if (targetType.IsEnum)
            return Enum.Parse(targetType, value);

        // Reached for every other property type. No filter with that property's key can then be
        // applied.
        throw new ArgumentException($"Unsupported property type: {targetType}");
    }
}
