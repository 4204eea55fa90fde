// Stand-in for DevExpress.Mvvm (not the vendor's library): only the members that
// AutotuningModule calls, written from its callers.
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace DevExpress.Mvvm
{
    /// <summary>
    /// How a shown notification ended.
    /// </summary>
    public enum NotificationResult
    {
        Activated,
        UserCanceled,
        TimedOut,
        ApplicationHidden,
        Dropped,
        None,
        Yes,
        No,
        OK,
        Cancel
    }

    public interface INotification
    {
        /// <summary>
        /// Shows the notification; the task ends when it is clicked, closed or timed out.
        /// </summary>
        Task<NotificationResult> ShowAsync();
    }

    public interface INotificationService
    {
        /// <summary>
        /// Creates a notification whose content binds to viewModel (Text, Background, Width,
        /// Height).
        /// </summary>
        INotification CreateCustomNotification(object viewModel);
    }
}

namespace DevExpress.Mvvm.POCO
{
    public static class ViewModelSource
    {
        /// <summary>
        /// Runs the construction expression and returns the object it builds.
        /// </summary>
        public static T Create<T>(Expression<Func<T>> constructorExpression) where T : class
        {
            return constructorExpression.Compile()();
        }
    }
}

namespace DevExpress.Mvvm.DataAnnotations
{
    /// <summary>
    /// Marks a class meant to be created through ViewModelSource.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class POCOViewModelAttribute : Attribute
    {
    }
}
