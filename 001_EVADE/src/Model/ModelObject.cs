using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;

namespace EVADE.Model
{
    /// <summary>
    /// Base of the saved model. A property set through SetEdited raises PropertyChanged and, when
    /// its value changed, sends ProjectIsDirty, so the program asks to save before exit, new and
    /// open. Loading a file sets these properties too; the loader clears the dirty flag after it.
    /// </summary>
    public abstract class ModelObject : ObservableObject
    {
        protected bool SetEdited<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(ref field, value, propertyName))
            {
                return false;
            }

            SendEdited();
            return true;
        }

        protected static void SendEdited()
        {
            WeakReferenceMessenger.Default.Send(Messages.ProjectIsDirty);
        }
    }
}
