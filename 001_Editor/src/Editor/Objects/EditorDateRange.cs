/*
 * Extends DateRange so the editor is notified of date changes and can turn the range into an SQL
 * filter. The supplied callback runs whenever the start or end value really changes, and Clear
 * resets both dates while raising the callback only once. GetWhereBuilder builds the filter for
 * one property of a mappable type, and AddWhereBuilder ANDs that filter onto a SelectBuilder's
 * WHERE clause.
 */
namespace de.BrileTia.PIM.Editor.Objects;

using System;
using de.BrileTia.Core.Mapper;
using de.BrileTia.Data.SQL.Builder;
using de.BrileTia.Metro.Dialogs;

internal class EditorDateRange : DateRange
{
  private readonly Action dateChangedCallback;

  public EditorDateRange(bool hasTime, Action dateChangedCallback)
  {
    this.HasTime = hasTime;
    this.dateChangedCallback = dateChangedCallback;
  }

  public bool HasTime { get; }

  public bool IsClearing { get; private set; }

  public void AddWhereBuilder<T>(string nameofProperty, SelectBuilder sb) where T : MappableObject
  {
    var whereBuilder = this.GetWhereBuilder<T>(nameofProperty);
    if (whereBuilder == null)
    {
      return;
    }

    sb.GetWhereAsAnd().Add(whereBuilder);
  }

  public void Clear()
  {
    // While IsClearing is set, OnDateChanged ignores the two assignments below, so the callback
    // runs once at the end instead of once per date.
    this.IsClearing = true;
    this.StartDate = null;
    this.EndDate = null;
    this.IsClearing = false;
    this.dateChangedCallback();
  }

  public IWhereBuilder GetWhereBuilder<T>(string nameofProperty, bool includeNull = true) where T : MappableObject
  {
    // With no bounds there is no filter: null is returned and AddWhereBuilder leaves the query
    // unchanged.
    if (this.StartDate == null
      && this.EndDate == null)
    {
      return null;
    }

    DateTime? dateTo;
    if (this.EndDate != null
      && !this.HasTime)
    {
      // For a date-only range the end covers its whole day, so an end at 14:00 becomes
      // 23:59:59.9999999 of that same day.
      dateTo = this.EndDate.Value.Date.AddDays(1).AddTicks(-1);
    }
    else
    {
      dateTo = this.EndDate;
    }

    var fieldWhereBuilder = WhereDateRange.FromMappableObject<T>(nameofProperty, this.StartDate, dateTo);
    if (!includeNull)
    {
      return fieldWhereBuilder;
    }

    // When includeNull is true, rows whose property is NULL also match, because the range test is
    // ORed with an IS NULL test.
    var orWhere = new OrWhere();
    orWhere.Add(fieldWhereBuilder);
    orWhere.Add(IsNull.FromMappableObject<T>(nameofProperty, false));
    return orWhere;
  }

  protected override void OnDateChanged(DateTime? oldStartDateTime, DateTime? newStartDateTime, DateTime? oldEndDateTime, DateTime? newEndDateTime)
  {
    if (this.IsClearing)
    {
      return;
    }

    // Assigning a value equal to the old one does not trigger the callback.
    if (oldStartDateTime != newStartDateTime
      || oldEndDateTime != newEndDateTime)
    {
      this.dateChangedCallback();
    }

    base.OnDateChanged(oldStartDateTime, newStartDateTime, oldEndDateTime, newEndDateTime);
  }
}
