namespace DravoNia.Modeling.Documentation
{
	/// <summary>
	/// Names of the requirement document modules and pages that [Spec(module, page, version,
	/// section)] refers to.
	/// </summary>
	public static class DocRecPageModuleConstants
	{
		public const string SVPipeline = "SVPipeline";
		public const string ConfigurationofAlgorithm = "Configuration of Algorithm";
	}
}
