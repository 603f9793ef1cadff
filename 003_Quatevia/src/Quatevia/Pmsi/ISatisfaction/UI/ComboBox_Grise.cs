using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Quatevia.Pmsi.ISatisfaction.UI
{
  /// <summary>
  /// Drop-down list that draws chosen entries greyed and italic and steers the selection away from
  /// them; hidden indexes are positions, so they are not shifted when Items changes.
  /// </summary>
  public class ComboBox_Grise : ComboBox
  {
    #region Composants

    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion Composants

    /* Déclarations */

    private int _MoveDirection, _LastIndex = -1;
    private int _CurrentIndex;
    private Color _CurrentColor;
    private Font _CurrentFont, _GreyFont;
    // Index dans la ComboBox des éléments à griser
    private List<int> _ListHiddenIndexes;

    public ComboBox_Grise()
      : base()
    {
      // Indexes des éléments à griser
      _ListHiddenIndexes = new List<int>();

      // Initialisation des composants
      InitializeComponent();

      // Propriétés d'affichage de la ComboBox
      base.DrawMode = DrawMode.OwnerDrawFixed;

      // Evénement: rotation de la molette de la souris
      MouseWheel += new MouseEventHandler(ComboBox_MouseWheel);

      // Nouvelle police: italique
      _GreyFont = new Font(
        Font.FontFamily,
        Font.Size,
        FontStyle.Italic
      );
    }

    /// <summary>
    /// Initialise les composants et abonne les événements de la ComboBox
    /// </summary>
    private void InitializeComponent()
    {
      SuspendLayout();

      /* Evénements (events) */
      MouseClick += new MouseEventHandler(ComboBox_MouseWheel); 		
      // Un élément de la ComboBox est en cours de redéssin
      DrawItem += new DrawItemEventHandler(ComboBox_DrawItem);
      SelectedIndexChanged += new EventHandler(ComboBox_SelectedIndexChanged);
      FontChanged += new EventHandler(ComboBox_FontChanged);
      // Le texte de la ComboBox change
      TextChanged += new EventHandler(ComboBox_TextChanged);
      /* Fin des events */

      ResumeLayout(false);
    }

    #region Gestion des Indexes
    /* Méthodes Publiques: gèrent l'affichage en grisant une entrée */

    [System.ComponentModel.DefaultValue(System.Windows.Forms.DrawMode.OwnerDrawFixed)]
    [System.ComponentModel.Category("Behavior")]
    [System.ComponentModel.Browsable(false)]
    public new System.Windows.Forms.DrawMode DrawMode
    {
      // DrawMode is fixed to OwnerDrawFixed and has no setter, so callers cannot turn off the
      // drawing that greys entries.
      get { return System.Windows.Forms.DrawMode.OwnerDrawFixed; }
    }

    /// <summary>
    /// Grise un élément de la ComboBox
    /// </summary>
    /// <param name="index">Index de l'entrée à masquer</param>
    /// <returns>Position de l'index dans la liste des éléments masqués, ou -1</returns>
    public int HideItem(int index)
    {
      // Si l'index est valide
      if (index >= 0 && index < Items.Count && _ListHiddenIndexes.IndexOf(index) < 0)
      {
        // Ajoute l'index à la liste
        _ListHiddenIndexes.Add(index);

        // Si l'index est égal à l'élément selectionné
        if (index == SelectedIndex)
          // Déselectionne l'élément 
          SelectedIndex = -1;

        // The returned position equals the count minus one only until ShowItem removes earlier
        // entries, after which positions shift.
        return _ListHiddenIndexes.Count - 1;
      }

      // Out-of-range indexes and indexes already greyed are ignored and give -1.
      return -1;
    }

    /// <summary>
    /// Grise tous les éléments d'un range
    /// </summary>
    /// <param name="range"></param>
    public void HideRange(IEnumerable<int> range)
    {
      // Each index goes through HideItem, so invalid or duplicate values are skipped one by one
      // without stopping the loop.
      foreach (int i in range)
        HideItem(i);
    }

    /// <summary>
    /// Affiche tous les éléments de la liste
    /// </summary>
    public void ShowAll()
    {
      // Suppprime tous les éléments de la liste
      _ListHiddenIndexes.Clear();
    }

    /// <summary>
    /// Affiche l'élément à l'index index
    /// </summary>
    /// <param name="index">Index de l'élément à afficher</param>
    public void ShowItem(int index)
    {
      // Suppprime l'index
      _ListHiddenIndexes.Remove(index);
    }

    #endregion Gestion des Indexes

    #region Evénements

    /* Méthodes Privées: Evénements */

    /// <summary>
    /// Evenement Windows: redéssin d'un élément de la ComboBox
    /// </summary>
    private void ComboBox_DrawItem(object sender, DrawItemEventArgs e)
    {
      // Index de l'élément à dessiner
      _CurrentIndex = e.Index;
      // The edit area with no entry selected (index -1) has no text to draw.
      if (_CurrentIndex < 0)
        return;

      // SI l'index ne fait pas parti de ceux grisés ...
      if (_ListHiddenIndexes.IndexOf(_CurrentIndex) < 0)
      {
        // Only enabled entries get the selection background, so a greyed entry under the cursor
        // never looks highlighted.
        e.DrawBackground();
        _CurrentColor = ForeColor;
        _CurrentFont = Font;
      }
      // SINON ...
      else
      {
        // Greyed entries are drawn dark grey in the italic font built from the control's current
        // font.
        _CurrentColor = Color.DarkGray;
        _CurrentFont = _GreyFont;
      }

      // Hack: Nécessaire en l'état sinon le texte s'affiche à l'extremité gauche de la ComboBox
      using (SolidBrush brush = new SolidBrush(_CurrentColor))
        e.Graphics.DrawString(
          Items[_CurrentIndex].ToString(),
          _CurrentFont, brush,
          e.Bounds.Height - 16,
          e.Bounds.Y
        );
    }

    /// <summary>
    /// Evenement Windows: une nouvelle police est appliquée à la ComboBox
    /// </summary>
    private void ComboBox_FontChanged(object sender, EventArgs e)
    {
      // The italic font is rebuilt on every font change so greyed entries keep the same family and
      // size as the others; the previous one is released.
      _GreyFont.Dispose();
      _GreyFont = new Font(
        Font.FontFamily,
        Font.Size,
        FontStyle.Italic
      );
    }

    /// <summary>
    /// Evenement Windows: un nouvel élément de la ComboBox est selectionnée
    /// </summary>
    private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      // Index de l'élément selectionné
      int index = SelectedIndex;

      // SI l'élément selectionné est l'un de ceux grisés ...
      if (_ListHiddenIndexes.IndexOf(index) >= 0 && index != -1)
      {
        // SI la liste se déplace (molette) ...
        if (_MoveDirection != 0)
        {
          // Recherche de l'élément suivant
          int i = 0;
          // Scanning starts one step past the greyed entry in the wheel direction; at either end
          // of the list, with no enabled entry beyond it, the last selection comes back.
          index += _MoveDirection;
          while (i < Items.Count)
          {
            // Si on a atteint les bornes de la liste: ON SORT
            if (index < 0 || index >= Items.Count)
            {
              index = SelectedIndex = _LastIndex;
              break;
            }
            // SI l'élément est valide: ON SORT
            if (_ListHiddenIndexes.IndexOf(index) < 0)
            {
              // Setting SelectedIndex here re-enters this handler; _MoveDirection is still set,
              // but the new index is not greyed, so the nested call only records _LastIndex and
              // resets the direction.
              SelectedIndex = index;
              break;
            }
            i++;
            index += _MoveDirection;
          }
        }
        // SINON ...
        else
          index = SelectedIndex = _LastIndex;
      }

      // Le dernier index selectionné = index
      _LastIndex = index;
      // The direction is consumed by one selection change, so a later keyboard or programmatic
      // change to a greyed entry falls back to _LastIndex instead of scanning.
      _MoveDirection = 0;
    }

    /// <summary>
    /// Evenement Windows: rotation de la molette de la souris
    /// </summary>
    private void ComboBox_MouseWheel(object sender, MouseEventArgs e)
    {
      // A negative wheel delta (scrolling down) moves toward higher indexes, so it maps to +1;
      // upward scrolling maps to -1.
      _MoveDirection = e.Delta == 0 ? 0 :
        e.Delta < 0 ? 1 :
        -1;
    }

    /// <summary>
    /// Evenement Windows: Mise à jour du texte de la ComboBox (SelectedItem)
    /// </summary>
    private void ComboBox_TextChanged(object sender, EventArgs e)
    {
      // SI la ComboBox est vide,   alors    on déselectionne
      if (Text == "")
        SelectedIndex = -1;
    }

    #endregion Evénements
  }
}
