/*
 * A WinUI dialog offers three option buttons and reports which one was pressed through
 * CustomResult rather than the built-in ContentDialog result. The button captions and three
 * per-option note flags are dependency properties, so XAML can bind them, and any set flag turns
 * on DisplayNote. The Closing handler cancels every close attempt until a button handler clears
 * _doNotClose and calls Hide. This forces the user to pick one of the three options. Message and
 * NoteText only push text into named text blocks from the XAML.
 */
using Dental.Utils.MVVM;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
namespace Dental.Utils.Popups;
public sealed partial class ContentDialog3Options : ContentDialog
{
    #region DependencyProperties

    /// <summary>
    /// Caption for the first button; the changed callback writes the new value back through the CLR
    /// property, where SetValue with an equal value raises no further change, so it does not loop.
    /// </summary>
    public static readonly DependencyProperty Option1TextProperty = DependencyProperty.Register(
        nameof(Option1Text),
        typeof(string),
        typeof(ContentDialog3Options),
        new PropertyMetadata(null, (o, args) =>
        {
            if (o is not ContentDialog3Options control)
            {
                return;
            }
            control.Option1Text = (string)args.NewValue;
        }));

    public string Option1Text
    {
        get => (string)GetValue(Option1TextProperty);
        set => SetValue(Option1TextProperty, value);
    }

    public static readonly DependencyProperty Option2TextProperty = DependencyProperty.Register(
       nameof(Option2Text),
       typeof(string),
       typeof(ContentDialog3Options),
       new PropertyMetadata(null, (o, args) =>
       {
           if (o is not ContentDialog3Options control)
           {
               return;
           }
           control.Option2Text = (string)args.NewValue;
       }));

    public string Option2Text
    {
        get => (string)GetValue(Option2TextProperty);
        set => SetValue(Option2TextProperty, value);
    }

    public static readonly DependencyProperty Option3TextProperty = DependencyProperty.Register(
       nameof(Option3Text),
       typeof(string),
       typeof(ContentDialog3Options),
       new PropertyMetadata(null, (o, args) =>
       {
           if (o is not ContentDialog3Options control)
           {
               return;
           }
           control.Option3Text = (string)args.NewValue;
       }));

    public string Option3Text
    {
        get => (string)GetValue(Option3TextProperty);
        set => SetValue(Option3TextProperty, value);
    }

    /// <summary>
    /// The callback routes values set by binding or style through the CLR setter below, so
    /// DisplayNote is recomputed even when the setter was bypassed.
    /// </summary>
    public static readonly DependencyProperty IsOption1WithNoteProperty = DependencyProperty.Register(
       nameof(IsOption1WithNote),
       typeof(bool),
       typeof(ContentDialog3Options),
       new PropertyMetadata(false, (o, args) =>
       {
           if (o is not ContentDialog3Options control)
           {
               return;
           }
           control.IsOption1WithNote = (bool)args.NewValue;
       }));

    public bool IsOption1WithNote
    {
        get => (bool)GetValue(IsOption1WithNoteProperty);
        set
        {
            SetValue(IsOption1WithNoteProperty, value);
            // The flags are ORed, so DisplayNote is true if any option has a note: setting option
            // 2 to true with the others false gives true, and clearing it again gives false.
            DisplayNote = IsOption1WithNote || IsOption2WithNote || IsOption3WithNote;
        }
    }

    public static readonly DependencyProperty IsOption2WithNoteProperty = DependencyProperty.Register(
       nameof(IsOption2WithNote),
       typeof(bool),
       typeof(ContentDialog3Options),
       new PropertyMetadata(false, (o, args) =>
       {
           if (o is not ContentDialog3Options control)
           {
               return;
           }
           control.IsOption2WithNote = (bool)args.NewValue;
       }));

    public bool IsOption2WithNote
    {
        get => (bool)GetValue(IsOption2WithNoteProperty);
        set
        {
            SetValue(IsOption2WithNoteProperty, value);
            DisplayNote = IsOption1WithNote || IsOption2WithNote || IsOption3WithNote;
        }
    }

    public static readonly DependencyProperty IsOption3WithNoteProperty = DependencyProperty.Register(
      nameof(IsOption3WithNote),
      typeof(bool),
      typeof(ContentDialog3Options),
      new PropertyMetadata(false, (o, args) =>
      {
          if (o is not ContentDialog3Options control)
          {
              return;
          }
          control.IsOption3WithNote = (bool)args.NewValue;
      }));

    public bool IsOption3WithNote
    {
        get => (bool)GetValue(IsOption3WithNoteProperty);
        set
        {
            SetValue(IsOption3WithNoteProperty, value);
            DisplayNote = IsOption1WithNote || IsOption2WithNote || IsOption3WithNote;
        }
    }

    /// <summary>
    /// This is a derived value, so each flag setter overwrites it; a value assigned here directly
    /// lasts only until the next flag change.
    /// </summary>
    public static readonly DependencyProperty DisplayNoteProperty = DependencyProperty.Register(
      nameof(DisplayNote),
      typeof(bool),
      typeof(ContentDialog3Options),
      new PropertyMetadata(false, (o, args) =>
      {
          if (o is not ContentDialog3Options control)
          {
              return;
          }
          control.DisplayNote = (bool)args.NewValue;
      }));

    public bool DisplayNote
    {
        get => (bool)GetValue(DisplayNoteProperty);
        set => SetValue(DisplayNoteProperty, value);
    }
    #endregion

    /// <summary>
    /// This starts true so the dialog cannot be dismissed by Escape or any other close path. Once a
    /// button clears it, it is never set back to true.
    /// </summary>
    private bool _doNotClose = true;

    public ContentDialog3Options()
    {
        InitializeComponent();
        RequestedTheme = Themer.Instance.GetAppTheme();
        // Hooking Closing here covers every close attempt, including the one raised by Hide.
        Closing += ContentDialog_Closing;
    }

    private void ContentDialog_Closing(ContentDialog sender, ContentDialogClosingEventArgs args)
    {
        if (_doNotClose)
        {
            // Cancelling keeps the dialog open; only the three button handlers let it close.
            args.Cancel = true;
        }
    }

    public string Message
    {
        // This is write-only and forwards straight to the text block, so reading it back is not
        // possible.
        set => MessageTextBlock.Text = value;
    }
    public string NoteText
    {
        set => NotesTextBlock.Text = value;
    }

    /// <summary>
    /// This is set only by the three buttons and keeps its default until one of them is pressed.
    /// </summary>
    public EDialogResult CustomResult { get; set; }

    private void btn1_Click(object sender, RoutedEventArgs e)
    {
        CustomResult = EDialogResult.Primary;

        // This must be cleared before Hide, because Hide raises Closing and the handler would
        // otherwise cancel it.
        _doNotClose = false;
        Hide();
    }

    private void btn2_Click(object sender, RoutedEventArgs e)
    {
        CustomResult = EDialogResult.Secondary;

        _doNotClose = false;
        Hide();
    }

    private void btn3_Click(object sender, RoutedEventArgs e)
    {
        CustomResult = EDialogResult.Tertiary;

        _doNotClose = false;
        Hide();
    }
}
