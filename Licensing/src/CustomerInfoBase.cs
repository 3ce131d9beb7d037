/*
 * Holds a customer's id and email address as plain strings, stored without checks. Because the
 * class is abstract and its constructor protected, only derived classes can create it and carry
 * these two values.
 */
using Common.Core;
using System.Xml.Serialization;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Licensing {
public  abstract class CustomerInfoBase
{
	#region Constructor ............................................
	protected CustomerInfoBase() { }
	#endregion // Constructor

	#region Fields ................................................
	private string customerId; // CustomerId
	private string customerEmail; // CustomerEmail
	#endregion // Fields

	#region Properties
	public string  CustomerId { get { return customerId; } set { customerId = value; }} 
	public string  CustomerEmail { get { return customerEmail; } set { customerEmail = value; }} 
	#endregion //PROPERTIES
 }}
