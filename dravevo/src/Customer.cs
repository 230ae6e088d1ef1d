using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace dravevo
{
	/// <summary>
	/// Class manages customers for jobHandler.
	/// </summary>
	[System.Serializable()]
	public class Customers
	{
		private List<Customer> customerList;	// Customer list
		private string filepath = "";		// Filepath

		/// <summary>
		/// Creates manager for jobHandler customers.
		/// </summary>
		/// <param name="mainData">Mainfunction class</param>
		public Customers(MainData mainData)
		{
			// Filepath
			filepath = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder,
				Constants.JOBREPORT_CUSTOMERLIST);

			// Load customerbook
			LoadCustomerBook();
		}

		/// <summary>
		/// Get contacts.
		/// </summary>
		/// <returns>Returns customer list in tags</returns>
		public List<Customer> GetCustomerList()
		{
			// Sorts the stored list in place and returns that same instance, so callers see live
			// data; changes made through it are written only on the next SaveCustomerList.
			SortCustomerListByName();
			return customerList;
		}

		/// <summary>
		/// Sort customerlist by name.
		/// </summary>
		public void SortCustomerListByName()
		{
			// Orders by ID using culture-sensitive string.Compare; a null ID sorts before any
			// other.
			customerList.Sort((x, y) => string.Compare(x.ID, y.ID));
		}

		/// <summary>
		/// Add new contact to contact list.
		/// </summary>
		/// <param name="customer">Customer to add</param>
		public void Add(Customer customer)
        {
			// Add contact to list
			customerList.Add(customer);

			// Save data into file
			SaveCustomerList();
		}

		/// <summary>
		/// Remove customer from customer list.
		/// </summary>
		/// <param name="customer">Customer to remove</param>
		public void Remove(Customer customer)
        {
			// Customer does not override Equals, so only the same instance matches, not an equal
			// copy. Nothing is saved when it is absent.
			if (customerList.Contains(customer))
			{
				// Remove customer from customer list
				customerList.Remove(customer);

				// Save customer list into file
				SaveCustomerList();
			}
		}

		/// <summary>
		/// Remove customer by it's index from customer list.
		/// </summary>
		/// <param name="index">Customer to remove</param>
		public void RemoveAt(int index)
        {
			// Indices at or past Count are ignored and nothing is saved.
			if (customerList.Count > index)
			{
				// Remove customer from customer list
				customerList.RemoveAt(index);

				// Save customer list into file
				SaveCustomerList();
			}
		}

		/// <summary>
		/// Save customer list into file.
		/// </summary>
		public void SaveCustomerList()
		{
			// Create folder if doesn't exist
			string directory = Path.GetDirectoryName(filepath);
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);

			// Save customer list
			SortCustomerListByName();
			// The file is written in the ID order set just above. Failed writes are retried inside
			// SerializeObject and then dropped without an exception.
			Serialization.SerializeObject(filepath, customerList);
		}

		/// <summary>
		/// Load customer list from file.
		/// </summary>
		public void LoadCustomerBook()
        {
			// With no file a fresh empty list is used, and nothing is written until the first
			// change.
			if (File.Exists(filepath))
				customerList = Serialization.DeserializeObject<List<Customer>>(filepath);
			else
				customerList = new List<Customer>();
		}
    }

	/// <summary>
	/// Class describes customer for jobHandler
	/// </summary>
	[System.Serializable()]
	public class Customer
	{
		/// <summary>
		/// Gets or sets customer ID
		/// </summary>
		public string ID { get; set; }

		/// <summary>
		/// Gets or sets company name
		/// </summary>
		public string CompanyName { get; set; }

		/// <summary>
		/// Gets or sets customer address
		/// </summary>
		public string Address { get; set; }

		/// <summary>
		/// Gets or sets customer contacts
		/// </summary>
		public List<ContactPerson> Contacts { get; set; }

		/// <summary>
		/// Returns contacts in tags
		/// </summary>
		public List<string> ContactList
		{
			get
			{
				List<string> tags = new List<string>();
				// Null entries are skipped, so this list can be shorter than Contacts.
				foreach (ContactPerson item in Contacts)
				{
					if (item != null)
						tags.Add(item.nameAndEmail);
				}
				return tags;
			}
		}

		/// <summary>
		/// Initialize new customer.
		/// </summary>
		public Customer()
        {
			// Starts empty so ContactList can iterate a new customer.
			Contacts = new List<ContactPerson>();
        }
	}

	/// <summary>
	/// Class describes contact person for jobHandler
	/// </summary>
	[System.Serializable()]
	public class ContactPerson
	{
		// Variables
		private string name;
		private string email;

		/// <summary>
		/// Gets person name.
		/// </summary>
		public string fullName
        {
			get
			{
				return name;
			}
		}

		/// <summary>
		/// Gets person email.
		/// </summary>
		public string emailAddress
		{
			get
			{
				return email;
			}
		}

		/// <summary>
		/// Gets person name and email in one string.
		/// </summary>
		public string nameAndEmail
        {
			get
			{
				// Produces the "Name <email>" form that TryConvertToContactPerson parses back.
				return name + " <" + email + ">";
			}
		}

		/// <summary>
		/// Creates new contact person.
		/// </summary>
		/// <param name="name">Contact person name</param>
		/// <param name="email">Contact person email address</param>
		public ContactPerson(string name, string email)
        {
			this.name = name;
			this.email = email;
        }

		/// <summary>
		/// Convert contact person with name and email to ContactPerson object.
		/// </summary>
		/// <param name="nameAndEmail">Contact person name and email</param>
		/// <param name="contact">Converted contact person</param>
		/// <returns>Return if name and email are properly parsed</returns>
		public static bool TryConvertToContactPerson(string nameAndEmail, out ContactPerson contact)
        {
            // contact stays null on every false return.
            contact = null;
            try
            {
				// Empty input string
				if (string.IsNullOrWhiteSpace(nameAndEmail))
					return false;

				// Email has to end with ">"
				if (!nameAndEmail.EndsWith(">"))
					return false;

				// Find index with " <"
				int index = nameAndEmail.IndexOf(" <");

				// No " <" found
				if (index == -1)
                {
					return false;
				}

				// More characters behind
				if (nameAndEmail.Length > index + 3)
				{
					// Extract name
					string name = nameAndEmail.Remove(index);

					// Extract email
					string email = nameAndEmail.Remove(nameAndEmail.Length - 1, 1).Remove(0, index + 2);

					// Create contact person
					contact = new ContactPerson(name, email);
					return true;
				}

				// Reached when only ">" follows " <", e.g. "Ann <>", so an empty email is
				// rejected. An empty name, as in " <a>", is still accepted.
				return false;                   
			}
			catch
            {
				return false;
            }
        }
	}
}
