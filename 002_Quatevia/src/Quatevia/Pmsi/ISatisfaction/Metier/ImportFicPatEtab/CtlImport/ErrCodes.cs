/*
 * Defines the error codes of the import control as string constants, "C0" through "C48", one per
 * problem name, numbered in sequence with no gap or repeat, so each code maps back to exactly one
 * constant.
 */
namespace Quatevia.Pmsi.ISatisfaction.Metier.ImportFicPatEtab.CtlImport
{
   /// <summary>
   /// Members are plain strings, so codes compare as text: "C1" and "C10" are distinct, and an
   /// ordinal sort places "C10" before "C2".
   /// </summary>
   public class ErrCodes
{ 
    /// <summary>
    /// C0 is the only code named after the line as a whole rather than one of its fields.
    /// </summary>
    public const string PB_LECTURE_LIGNE                         = "C0" ;
    public const string PB_FINESS_NONRENSEIGNE                   = "C1" ;
    public const string PB_FINESS_DIFFERENT	                   = "C2" ;
    /// <summary>
    /// From here most fields take two consecutive codes, the _NONRENSEIGNE name first and the
    /// _NONVALIDE name second, such as C3 and C4.
    /// </summary>
    public const string PB_RAISONSOCIALE_NONRENSEIGNE            = "C3" ;
    public const string PB_RAISONSOCIALE_NONVALIDE	           = "C4" ;
    public const string PB_CIVILITE_NONRENSEIGNEE	               = "C5" ;
    public const string PB_CIVILITE_NONVALIDE	                   = "C6" ;
    public const string PB_NOMUSAGEPATIENT_NONRENSEIGNE	       = "C7" ;
    public const string PB_NOMUSAGEPATIENT_NONVALIDE	           = "C8" ;
    public const string PB_NOMNAISSANCEPATIENT_NONRENSEIGNE      = "C9" ;
    public const string PB_NOMNAISSANCEPATIENT_NONVALIDE         = "C10";
    public const string PB_PRENOMPATIENT_NONRENSEIGNE            = "C11";
    public const string PB_PRENOMPATIENT_NONVALIDE               = "C12";
    public const string PB_DATENAISSANCEPATIENT_NONRENSEIGNE     = "C13";
    public const string PB_DATENAISSANCEPATIENT_NONVALIDE        = "C14";
    public const string PB_SEXEPATIENT_NONRENSEIGNE              = "C15";
    public const string PB_SEXEPATIENT_NONVALIDE                 = "C16";
    /// <summary>
    /// C17 to C22 repeat the pattern of C7 to C12 for the RESPONSABLE names instead of the PATIENT
    /// names.
    /// </summary>
    public const string PB_NOMUSAGERESPONSABLE_NONRENSEIGNE      = "C17";
    public const string PB_NOMUSAGERESPONSABLE_NONVALIDE         = "C18";
    public const string PB_NOMNAISSANCERESPONSABLE_NONRENSEIGNE  = "C19";
    public const string PB_NOMNAISSANCERESPONSABLE_NONVALIDE     = "C20";
    public const string PB_PRENOMRESPONSABLE_NONRENSEIGNE        = "C21";
    public const string PB_PRENOMRESPONSABLE_NONVALIDE           = "C22";
    /// <summary>
    /// The two phone numbers have only a _NONVALIDE code each; their _NONRENSEIGNES case is the
    /// single code C25, named for both numbers together.
    /// </summary>
    public const string PB_TELFIXE_NONVALIDE                     = "C23";
    public const string PB_TELPORTABLE_NONVALIDE                 = "C24";
    public const string PB_TELFIXEETTELPORTABLE_NONRENSEIGNES    = "C25";
    public const string PB_ADRESSE1_NONRENSEIGNE                 = "C26";
    public const string PB_ADRESSE1_NONVALIDE                    = "C27";
    /// <summary>
    /// ADRESSE2 has only a _NONVALIDE code, unlike ADRESSE1 just above.
    /// </summary>
    public const string PB_ADRESSE2_NONVALIDE                    = "C28";
    public const string PB_CODEPOSTAL_NONRENSEIGNE               = "C29";
    public const string PB_CODEPOSTAL_NONVALIDE                  = "C30";
    public const string PB_VILLE_NONRENSEIGNEE                   = "C31";
    public const string PB_VILLE_NONVALIDE                       = "C32";
    public const string PB_NOADMINSEJ_NONRENSEIGNE               = "C33";
    public const string PB_NOADMINSEJ_NONVALIDE                  = "C34";
    public const string PB_IPP_NONRENSEIGNE                      = "C35";
    public const string PB_IPP_NONVALIDEOUENREGISTRE             = "C36";
    public const string PB_DATEENTREE_NONRENSEIGNEE              = "C37";
    public const string PB_DATEENTREE_NONVALIDE                  = "C38";
    public const string PB_DATESORTIE_NONRENSEIGNEE              = "C39";
    public const string PB_DATESORTIE_NONVALIDE                  = "C40";
    public const string PB_DATESORTIE_PASINCLUSEDANSPERIODE      = "C41";
    public const string PB_DUREESEJOUR_INFERIEUREA2JOURS		   = "C42";
    public const string PB_MODESORTIE_NONRENSEIGNE               = "C43";
    public const string PB_MODESORTIE_NONVALIDE                  = "C44";
    public const string PB_DERNIEREUF_NONRENSEIGNEE              = "C45";
    public const string PB_DERNIEREUF_NONVALIDE                  = "C46";
    /// <summary>
    /// C47 and C48 concern IPP like C35 and C36 but come after C46, so numeric order does not group
    /// codes by field.
    /// </summary>
    public const string PB_IPP_DEJATRANSMIS		                = "C47";
    public const string PB_IPP_ENDOUBLON                         = "C48";
    
}
}
