namespace DravoNia.Utility
{
	// Result-first function and procedure delegates used across the program.
	public delegate R Fun<R>();
	public delegate R Fun<R, A>(A a);
	public delegate R Fun<R, A, B>(A a, B b);
	public delegate R Fun<R, A, B, C>(A a, B b, C c);
	public delegate R Fun<R, A, B, C, D>(A a, B b, C c, D d);
	public delegate void Proc();
	public delegate void Proc<A>(A a);
	public delegate void Proc<A, B>(A a, B b);
	public delegate void Proc<A, B, C>(A a, B b, C c);
	public delegate void Proc<A, B, C, D>(A a, B b, C c, D d);
	/// <summary>Receives the command line of a second start of the program.</summary>
	public delegate void OtherInstanceCallback(string[] args);
}
