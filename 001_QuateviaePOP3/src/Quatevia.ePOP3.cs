/*
 * Defines two data carriers with no logic of their own: an immutable event payload whose three
 * values are fixed at construction and read through get-only properties, and a mutable descriptor
 * of fifteen string fields, each reached through a plain get/set pair. Neither type validates,
 * copies or converts anything, so null or empty strings pass straight through and callers must
 * check them. Every accessor and both constructors carry MethodImplOptions.NoInlining, which stops
 * the JIT from inlining them but does not change what they return.
 */
using System;
using System.Runtime.CompilerServices;

namespace Quatevia.ePOP3
{
	/// <summary>
	/// Derives from EventArgs so it fits the standard .NET event handler signature; its fields are
	/// assigned only in the constructor and have no setters, so no listener can alter an instance
	/// once it has been raised.
	/// </summary>
	public class BasketProgressionEventArgs : EventArgs
	{
		private BasketProgressionType messageType;
		private string message;
		private string description;

		/// <summary>
		/// Stores the three arguments exactly as given, with no null check, so passing null for
		/// _message or _description makes Message or Description return null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public BasketProgressionEventArgs(BasketProgressionType _type, string _message, string _description)
		{
			messageType = _type;
			message = _message;
			description = _description;
		}

		public BasketProgressionType MessageType
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return messageType;
			}
		}

		public string Message
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return message;
			}
		}

		public string Description
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return description;
			}
		}
	}
	/// <summary>
	/// Holds one descriptor record as independent string properties; nothing links the fields to
	/// each other, so keeping related values consistent is left to whoever fills them.
	/// </summary>
	public class BasketFileDesc
	{
		private string id;
		private string finess;
		private string annee;
		private string applicationGeneratrice;
		private string signatureApplicationGeneratrice;
		private string champPMSI;
		private string applicationCible;
		private string periode;
		private string periodeAffichage;
		private string typeArchive;
		private string statut;
		private string archiveID;
		private string filePath;
		private string signatureFichier;
		private string commentaire;

		/// <summary>
		/// The empty constructor leaves every field null, so readers must expect null from any
		/// property that has not yet been assigned.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public BasketFileDesc()
		{
		}

		public string ID
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return id;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				id = value;
			}
		}

		public string Finess
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return finess;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				finess = value;
			}
		}

		public string Annee
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return annee;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				annee = value;
			}
		}

		public string ApplicationGeneratrice
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return applicationGeneratrice;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				applicationGeneratrice = value;
			}
		}

		public string SignatureApplicationGeneratrice
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return signatureApplicationGeneratrice;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				signatureApplicationGeneratrice = value;
			}
		}

		public string ChampPMSI
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return champPMSI;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				champPMSI = value;
			}
		}

		public string ApplicationCible
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return applicationCible;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				applicationCible = value;
			}
		}

		public string Periode
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return periode;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				periode = value;
			}
		}

		public string PeriodeAffichage
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return periodeAffichage;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				periodeAffichage = value;
			}
		}

		public string TypeArchive
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return typeArchive;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				typeArchive = value;
			}
		}

		public string Statut
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return statut;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				statut = value;
			}
		}

		public string ArchiveID
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return archiveID;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				archiveID = value;
			}
		}

		/// <summary>
		/// Kept as raw text: no path normalisation or existence check happens here.
		/// </summary>
		public string FilePath
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return filePath;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				filePath = value;
			}
		}

		/// <summary>
		/// Like SignatureApplicationGeneratrice, this value is stored as an opaque string and is
		/// never verified by this class.
		/// </summary>
		public string SignatureFichier
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return signatureFichier;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				signatureFichier = value;
			}
		}

		public string Commentaire
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return commentaire;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				commentaire = value;
			}
		}
	}
}
