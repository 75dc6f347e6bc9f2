/*
 * Turns WPF multi-binding values into a decision on whether an entity is concealed. The decision
 * compares the entity's hide level and OEM id with the current user's level and OEM id. Each
 * converter unpacks its bound values in its own layout, checks them with the shared helpers, and
 * passes the four core values to the typed _convert rule in the abstract base. That rule returns
 * true when the entity is concealed. The public converters return that bool directly, a chosen
 * object, a chosen DataTemplate, or the OR over several hide levels, and all share one ConvertBack
 * that returns only the converter parameter.
 */
namespace Daltetia.Security.Converters
{
  using System;
  using System.Globalization;
  using System.Linq;
  using System.Windows;
  using System.Windows.Data;
  using Daltetia.Data;
  using Daltetia.Security.Properties;

  /// <summary>
  /// Holds the concealment rule and the argument checks that the converters below share. It
  /// implements no converter interface itself, so each subclass adds IMultiValueConverter and
  /// decides how values reach _convert.
  /// </summary>
  public abstract class IsConcealedConverterBase
  {
    /// <summary>
    /// These are the levels the rule treats specially. Level 0 is an entity every user may see, or
    /// a default user, and level 1 is an OEM user who sees every entity of its own OEM.
    /// </summary>
    protected const int UserLevel = 0;
    protected const int OemLevel = 1;

    /// <summary>
    /// Expects values as [entity hide level, entity OEM id, user level, user OEM id, optional
    /// force-conceal bool] and returns a boxed bool, treating the entity as concealed while the
    /// bindings are incomplete.
    /// </summary>
    protected object _convert(
      object[] values,
      Type targetType,
      object parameter,
      CultureInfo culture)
    {
      try
      {
        // There are too few values to decide yet, so the entity stays concealed.
        if (values.Length < 2)
        {
          return true;
        }

        // bindings source not yet available, need them to [re]evaluate
        if (values.Any(i => i == DependencyProperty.UnsetValue))
        {
          return true;
        }

        // A true fifth value forces concealment before any check is made, while a false or
        // non-bool fifth value is ignored.
        if (values.Length > 4 && values[4] is bool b && b)
        {
          return true;
        }

        // Hide and user levels must be boxed Int32 values of zero or more, or an ArgumentException
        // with the resource message is raised. OEM ids instead fall back to empty, which the typed
        // rule then treats as concealed.
        int entityHideLevel = this.NotNullPositiveIntOrThrow(
          values[0],
          Resources.ExpectingPositiveIntForHideExMsg);

        string entityOemId = values[1] as string ?? string.Empty;

        int currentUserHideLevel = this.NotNullPositiveIntOrThrow(
          values[2],
          Resources.ExpectingPositiveIntForUserLevelExMsg);

        string currentUserOemId = values[3] as string ?? string.Empty;

        // A bool converter parameter becomes the override flag, so with true a user at level 0
        // sees everything concealed. Any other parameter leaves the flag false.
        bool verbose = false;
        if (parameter != null && parameter is bool b1)
        {
          verbose = b1;

          this._convert(
              entityHideLevel,
              entityOemId,
              currentUserHideLevel,
              currentUserOemId,
              verbose);
        }

        return this._convert(
              entityHideLevel,
              entityOemId,
              currentUserHideLevel,
              currentUserOemId,
              verbose);
      }
      catch (Exception exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Applies the checks in order, and the first one that matches wins. With matching OEM ids "A",
    /// entity 3 and user 2 gives 3 &gt; 2, so it is concealed, and entity 2 with user 2 is visible.
    /// Entity 3 with user 1 is visible through the OEM branch. With OEM ids "A" and "B", any entity
    /// above 0 falls through to the final concealed return.
    /// </summary>
    protected bool _convert(
      int entityHideLevel,
      string deviceOemId,
      int currentSecurityPrincipleHideLevel,
      string currentSecurityPrincipleOemId,
      bool concealedIfUserLevelOverride)
    {
      // with the override set, everything is concealed from default users
      if (concealedIfUserLevelOverride && currentSecurityPrincipleHideLevel == UserLevel)
      {
        return true;
      }

      // to reduce risk that an empty or NULL OemId will have equality comparison, if either  is empty or NULL then it's concealed
      if (String.IsNullOrWhiteSpace(deviceOemId) || String.IsNullOrWhiteSpace(currentSecurityPrincipleOemId))
      {
        return true;
      }
      // for entities not in need or hiding, the won't be hidden
      else if (entityHideLevel == UserLevel)
      {
        return false;
      }
      // OEM level users see everything of their own OEM
      else if (currentSecurityPrincipleHideLevel == OemLevel && deviceOemId.Equals(currentSecurityPrincipleOemId))
      {
        return false;
      }
      // for higher user levels of the same OEM
      else if (
          currentSecurityPrincipleHideLevel > 1 &&
          deviceOemId.Equals(currentSecurityPrincipleOemId))
      {
        // If the entity hidelevel > the authorised user level then it is concealed,
        // otherwise it's permitted
        return entityHideLevel > currentSecurityPrincipleHideLevel;
      }

      // default = hidden
      return true;
    }

    /// <summary>
    /// Returns a one-element array holding the parameter, whatever targetTypes asks for; value is
    /// not used.
    /// </summary>
    protected object[] _convertBack(
      object value,
      Type[] targetTypes,
      object parameter,
      CultureInfo culture)
    {
      return new[] { parameter };
    }

    /// <summary>
    /// Rejects null and any non-string, and otherwise returns the string itself.
    /// </summary>
    protected string NotNullStringOrThrow(object testValue, string exceptionMessage)
    {
      if (testValue == null)
        throw new ArgumentException(
          exceptionMessage);

      if (testValue is string == false)
        throw new ArgumentException(
          exceptionMessage);

      return testValue.ToString();
    }

    /// <summary>
    /// Unlike NotNullStringOrThrow, this accepts null and returns it as an empty string, and throws
    /// only for non-string objects.
    /// </summary>
    protected string StringOrEmptyOrThrow(object testValue, string exceptionMessage)
    {
      if (testValue == null)
        return string.Empty;

      if (!(testValue is string testString))
        throw new ArgumentException(
          exceptionMessage);

      return testString;
    }

    /// <summary>
    /// Accepts only an exact boxed Int32 of zero or more. A long, a string "2" or -1 all throw.
    /// </summary>
    protected int NotNullPositiveIntOrThrow(object testValue, string exceptionMessage)
    {
      if (testValue == null || testValue.GetType() != typeof(Int32))
        throw new ArgumentException(
          exceptionMessage);

      var testInt = (int)testValue;

      if (testInt < 0)
        throw new ArgumentException(
          exceptionMessage);

      return testInt;
    }
  }

  /// <summary>
  /// Takes at least five values, and the last one must be a bool. True forces concealed, and false
  /// passes the first four values to the shared rule.
  /// </summary>
  public sealed class OverrideableIConcealedConverter : IsConcealedConverterBase, IMultiValueConverter
  {
    public object Convert(
      object[] values,
      Type targetType,
      object parameter,
      CultureInfo culture)
    {
      if (values.Length < 5)
      {
        return true;
      }

      // bindings source not yet available, need them to [re]evaluate
      if (values.Any(i => i == DependencyProperty.UnsetValue))
      {
        return true;
      }

      // By definition, there needs to be a true/false and it's the last part of the list of values
      var potential = values[values.Length - 1];

      if (potential is bool b)
      {
        if (b == true)
          return true;
      }
      else
        throw new ArgumentException(Resources.String14, "parameter");

      // Only four values are passed on, so the base's fifth-value check never fires here. A bool
      // parameter can still set the level 0 override.
      return this._convert(
        new[] { values[0], values[1], values[2], values[3] },
        targetType,
        parameter,
        culture);
    }

    public object[] ConvertBack(
      object value,
      Type[] targetTypes,
      object parameter,
      CultureInfo culture)
    {
      return this._convertBack(value, targetTypes, parameter, culture);
    }
  }

  /// <summary>
  /// Passes the bindings unchanged to the shared rule, so both a fifth bool value and a bool
  /// parameter take effect.
  /// </summary>
  public sealed class IsConcealedConverter : IsConcealedConverterBase, IMultiValueConverter
  {
    public object Convert(
      object[] values,
      Type targetType,
      object parameter,
      CultureInfo culture)
    {
      return _convert(
          values,
          targetType,
          parameter,
          culture);
    }

    public object[] ConvertBack(
      object value,
      Type[] targetTypes,
      object parameter,
      CultureInfo culture)
    {
      return this._convertBack(
          value,
          targetTypes,
          parameter,
          culture);
    }
  }

  /// <summary>
  /// Expects any number of entity hide levels, followed by the entity OEM id, the user level and
  /// the user OEM id. It reports concealed if any of the hide levels would be concealed.
  /// </summary>
  [Obsolete("Use implementations of IAggregateHideObservers and or IHideObserver instead")]
  public sealed class IsAnyConcealedConverter :
    IsConcealedConverterBase,
    IMultiValueConverter
  {
    public object Convert(
      object[] values,
      Type targetType,
      object parameter,
      CultureInfo culture)
    {
      // Unlike the other converters, this one throws when there are too few values instead of
      // returning concealed.
      if (values.Length < 5)
      {
        throw new ArgumentException(
          Resources.IsAnyConcealedExpectedParamsExMsg);
      }

      // bindings source not yet available, need them to [re]evaluate
      if (values.Any(i => i == DependencyProperty.UnsetValue))
      {
        return true;
      }

      // The last three slots are read from the end, so the number of leading hide levels can vary.
      string entityOemId = this.StringOrEmptyOrThrow(
          values[values.Length - 3],
          Resources.ExpectingNonNullStringDeviceOemIdExMsg);

      int currentUserHideLevel = this.NotNullPositiveIntOrThrow(
          values[values.Length - 2],
          Resources.ExpectingPositiveIntForUserLevelExMsg);

      string currentUserOemId = this.StringOrEmptyOrThrow(
          values[values.Length - 1],
          Resources.ExpectingNonNullStringCurrentUsersAccountIdExMsg);

      // Every value before the last three is a hide level, so five values give two hide levels.
      int take = values.Length - 3;

      // Starts at -1 so that the first value reports index 0 in its error message. ToList builds
      // the list once, so each index is counted once.
      int paramCount = -1;

      var hideLevels =
          values
              .Take(take)
              .Select(
                  value =>
                  {
                    paramCount++;

                    return this.NotNullPositiveIntOrThrow(
                        value,
                        $"{Resources.ExpectingPositiveIntForHideExMsg} [param index:{paramCount}]");
                  })
              .ToList();

      // Stops at the first concealed level. For example, levels [2, 0] with user level 1 and OEM
      // "A" on both sides are each visible, so the result is false. A blank OEM id would make the
      // first level concealed.
      foreach (var entityHideLevel in hideLevels)
      {
        var result = this._convert(
            entityHideLevel,
            entityOemId,
            currentUserHideLevel,
            currentUserOemId,
            false);

        if (result == true)
          return true;
      }

      return false;
    }

    public object[] ConvertBack(
      object value,
      Type[] targetTypes,
      object parameter,
      CultureInfo culture)
    {
      return this._convertBack(value, targetTypes, parameter, culture);
    }
  }

  /// <summary>
  /// Maps the shared rule's bool onto two objects set on the converter instance. A value left unset
  /// is returned as null.
  /// </summary>
  public sealed class IsConcealedToValueConverter :
    IsConcealedConverterBase,
    IMultiValueConverter
  {
    public object ConcealedValue { get; set; }

    public object NotConcealedValue { get; set; }

    public object Convert(
      object[] values,
      Type targetType,
      object parameter,
      CultureInfo culture)
    {
      bool verbose = false;
      if (parameter != null && parameter is bool verboseParam)
      {
        verbose = verboseParam;

        // With a true parameter and an int user level of 0 in the third slot, this returns
        // ConcealedValue at once, before any other value is checked.
        if (verbose && values.Length > 2 && values[2] is int userLevel && userLevel == IsConcealedConverterBase.UserLevel)
          return ConcealedValue;
      }

      // The base returns a boxed bool or throws, so this cast holds.
      var isConcealed = (bool)_convert(
          values,
          targetType,
          parameter,
          culture);

      if (isConcealed)
      {
        return ConcealedValue;
      }

      return NotConcealedValue;
    }

    public object[] ConvertBack(
      object value,
      Type[] targetTypes,
      object parameter,
      CultureInfo culture)
    {
      return this._convertBack(
          value,
          targetTypes,
          parameter,
          culture);
    }
  }

  /// <summary>
  /// Works like the value converter but chooses between two DataTemplates, so a view can show a
  /// placeholder template for concealed items.
  /// </summary>
  public sealed class IsConcealedToDataTemplateConverter :
    IsConcealedConverterBase,
    IMultiValueConverter
  {
    public DataTemplate ConcealedTemplate { get; set; }

    public DataTemplate NotConcealedTemplate { get; set; }

    public object Convert(
      object[] values,
      Type targetType,
      object parameter,
      CultureInfo culture)
    {
      // present a concealed template generically indicating the state of the confidentiality
      // of article.  This gives reason as to why some view items are missing
      bool verbose = false;
      if (parameter != null && parameter is bool verboseParam)
      {
        verbose = verboseParam;

        // The same early return for a level 0 user applies here. Because it runs before _convert,
        // no values are checked in that case.
        if (verbose && values.Length > 2 && values[2] is int userLevel && userLevel == IsConcealedConverterBase.UserLevel)
          return ConcealedTemplate;
      }

      var isConcealed = (bool)_convert(
          values,
          targetType,
          parameter,
          culture);

      if (isConcealed)
      {
        return ConcealedTemplate;
      }

      return NotConcealedTemplate;
    }

    public object[] ConvertBack(
      object value,
      Type[] targetTypes,
      object parameter,
      CultureInfo culture)
    {
      return this._convertBack(
          value,
          targetTypes,
          parameter,
          culture);
    }
  }
}
