/*
 * Looks up a product id string by field name, reading the public static fields of ProductId
 * through reflection.
 */
using System.Reflection;

public class ProductId {
	public static string BOOST10 = "com.weldetec.fidgetspinner3d.boost10";
	public static string BOOST20 = "com.weldetec.fidgetspinner3d.boost20";
	public static string BOOST50 = "com.weldetec.fidgetspinner3d.boost50";
	public static string FRICTION050 = "com.weldetec.fidgetspinner3d.friction050";
	public static string FRICTION025 = "com.weldetec.fidgetspinner3d.friction025";
	public static string FRICTION000 = "com.weldetec.fidgetspinner3d.friction000";

	// constructor
	public ProductId() {}

	/// <summary>
	/// The tag must match a field name exactly, e.g. "BOOST20" returns the boost20 id; an unknown
	/// name makes GetField return null.
	/// </summary>
	public static string GetProductId(string tag) {
		FieldInfo field = typeof(ProductId).GetField(tag);
		string productId = field.GetValue(null) as string;
		return productId;
	}
}
