using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Evvilix.Sys.Lib.Cryptography;
using Convert = System.Convert;

namespace Evvilix.Sys.Lib.Licensing
{
	/// <summary>
	/// Licensing structure
	/// </summary>
	[Serializable]
	public class License
	{
		/// <summary>
		/// Licensed customer
		/// </summary>
		private LicenseCustomer _customer = new LicenseCustomer();

		/// <summary>
		/// Licensed modules
		/// </summary>
		private ArrayList _modules = new ArrayList();

		/// <summary>
		/// Available transaction (loan)
		/// </summary>
		private LicenseTransaction _transaction = new LicenseTransaction();
                       
		/// <summary>
		/// An optional internal license identifier that could be used in license management system.
		/// </summary>
		private string						_licenseNumber;

		/// <summary>
		/// An optional license identifier
		/// </summary>
		private string						_licenseId;
               
		/// <summary>
		/// License number
		/// </summary>
		[XmlElement("LicenseNumber")]
		public string LicenseNumber
		{
			get
			{
				return _licenseNumber;
			}
			set
			{
				_licenseNumber = value;
			}
		}

		/// <summary>
		/// License id
		/// </summary>
		[XmlElement("LicenseId")]
		public string LicenseId
		{
			get
			{
				return _licenseId;
			}
			set
			{
				_licenseId = value;
			}
		}


		/// <summary>
		/// Available transactions
		/// </summary>
		[XmlElement("Transaction")]
		public LicenseTransaction Transaction
		{
			get
			{
				return _transaction;
			}
			set
			{
				_transaction = value;
			}
		}

		/// <summary>
		/// Licensed customer
		/// </summary>
		[XmlElement("Customer")]
		public LicenseCustomer Customer
		{
			get
			{
				return _customer;
			}
			set
			{
				_customer = value;
			}
		}

		/// <summary>
		/// Licensed modules
		/// </summary>
		[XmlArray("Modules")]
		[XmlArrayItem("Module", typeof(LicenseModule))]
		public IList Modules
		{
			get
			{
				return _modules;
			}
			set
			{
				// The list is copied, so later changes to the caller's list don't reach the
				// licence. A null value throws.
				_modules = new ArrayList(value);
			}
		}

		/// <summary>
		/// Loads license from a XML file
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="publicKey"></param>
		public void		LoadLicenseFile(string fileName, string publicKey)
		{
			using(StreamReader reader = new StreamReader(fileName, Encoding.UTF8, true, 8192))
			{
				string license = reader.ReadToEnd();			
				LoadLicense(license, publicKey);
			}
		}

		/// <summary>
		/// Load license from a base 64 encoded string
		/// </summary>
		/// <param name="base64LicenseData"></param>
		/// <param name="publicKey"></param>
		public void		LoadLicense(string base64LicenseData, string publicKey)
		{
			byte[] plB				= System.Convert.FromBase64String(base64LicenseData);
			// Returns null when the signature or decryption fails. That is turned into a
			// LicenseException before any field changes.
			plB						= Crypto.DecryptAndVerifySign(plB, publicKey);
			if (plB == null)
			{
				throw new LicenseException("Invalid license. Decryption process failed.");
			}

			using(MemoryStream ms = new MemoryStream(plB))
			{
				XmlSerializer serializer	= new XmlSerializer(this.GetType());
				// All fields are swapped in only after deserialization succeeds, so a bad payload
				// leaves this instance unchanged.
				License l = (License) serializer.Deserialize(ms);
				this._customer = l._customer;
				this._licenseNumber = l._licenseNumber;
				this._modules = l._modules;
				this._transaction = l._transaction;
				this._licenseId = l._licenseId;
			}
		}

		/// <summary>
		/// Serialize License into a XML file.
		/// </summary>
		/// <param name="fileName">filename into which the license should be serialized.</param>
		/// <param name="privateKey">Private key used for encryption.</param>
		public void		SaveLicenseFile(string fileName, string privateKey)
		{
			using(MemoryStream mem = new MemoryStream())
			{
				//XmlSerializer doesn't serialize root namespaces!!
				XmlSerializer serializer = new XmlSerializer(this.GetType());
				// An empty namespace list stops XmlSerializer from adding the xsi and xsd
				// declarations to the root element.
				XmlQualifiedName[] nss = new XmlQualifiedName[1];
				nss[0] = XmlQualifiedName.Empty;
				XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces(nss);
					
				// The target file is opened and truncated before the encryption runs. If
				// EncryptAndSign throws, the file is left empty.
				using(StreamWriter file = new StreamWriter(fileName, false, Encoding.UTF8, 8192))
				{
					serializer.Serialize(mem, this, namespaces);
					byte[] xml = mem.ToArray();
					xml = Crypto.EncryptAndSign(xml, privateKey);
					string data = System.Convert.ToBase64String(xml, 0, xml.Length);
					file.Write(data);
				}
			}
		}

		/// <summary>
		/// Verify module status
		/// </summary>
		/// <param name="moduleId"></param>
		/// <returns></returns>
		public ModuleStatus VerifyModule(string moduleId)
		{
			// A null id never matches and is reported as Invalid, not NotFound.
			if (moduleId == null)
			{
				return  ModuleStatus.Invalid;
			}
			
			foreach(LicenseModule module in this.Modules)
			{
				// Exact, case-sensitive match. Only the first module with that id is checked.
				if (module != null && module.ModuleId == moduleId)
				{
					if (!module.Available)
					{                   
						return ModuleStatus.Disabled;
					}

					// Expiry is compared against local time plus ExpireDays.
					if (DateTime.Now > module.RealExpireDate)
					{
						return ModuleStatus.Expired;
					}

					return ModuleStatus.Active;
				}
			}
			return ModuleStatus.NotFound;
		}
	}



	/// <summary>
	/// License customer
	/// </summary>
	[Serializable]
	public class LicenseCustomer
	{
		private string _CustomerName;
		private string _CustomerNumber;

		/// <summary>
		/// Customer's name
		/// </summary>
		[XmlAttribute("CustomerName")]
		public string Name
		{
			get { return _CustomerName;	}
			set { _CustomerName = value; }
		}

		/// <summary>
		/// Customer's number
		/// </summary>
		[XmlAttribute("CustomerNumber")]
		public string Number
		{
			get	{ return _CustomerNumber; }
			set	{ _CustomerNumber = value; }
		}
	}

}
