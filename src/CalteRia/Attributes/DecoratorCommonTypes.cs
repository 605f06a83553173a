namespace CalteRia.Attributes
{
	/// <summary>
	/// Contains constants that are commonly needed by multiple decorator
	/// attributes.
	/// </summary>
	public static class DecoratorCommonTypes
	{
        /// <summary>
        /// This is the full string identity of the TypeConverter attribute.
        /// We need this here because the attributes in this assembly are
        /// identified only by their FullName, mostly because we don't want
        /// to depend on any other specific assembly within the engine that
        /// uses any of these attributes.
        /// </summary>
        public const string TYPECONVERTER = "System.ComponentModel.TypeConverterAttribute, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";

		/// <summary>
		/// <para>
		/// This is the full string identity of the ExpandableObject attribute
		/// defined in Xceed.Wpf (via extended WPF Toolkit) which is usually
		/// applied to a selected object so that the property grid will present
		/// it in an expandable manner.
		/// </para>
		/// <para>
		/// We need this here because the attributes in this assembly are
		/// identified only by their FullName, mostly because we don't want
		/// to depend on any other specific assembly within the engine that
		/// uses any of these attributes.
		/// </para>
		/// </summary>
		public const string EXPANDABLEOBJECTATTRIBUTE = "Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ExpandableObjectAttribute, Xceed.Wpf.Toolkit";
	}
}
