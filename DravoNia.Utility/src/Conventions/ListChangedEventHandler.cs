namespace DravoNia.Utility.Conventions
{
	/// <summary>Handles objects added to or removed from a list.</summary>
	public delegate void ListChangedEventHandler<T>(object sender, ListChangedEventArgs<T> e) where T : class;
}
