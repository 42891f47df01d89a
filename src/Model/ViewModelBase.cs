namespace Ashita.Model
{
    /// <summary>
    /// The base of the launcher's view models.
    /// </summary>
    public class ViewModelBase : NotifiableModel
    {
    }
}
