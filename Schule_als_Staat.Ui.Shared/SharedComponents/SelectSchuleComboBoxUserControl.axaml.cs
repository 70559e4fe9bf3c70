/*
 * Fills a combo box with schools from the API each time the control is loaded. Index 0 always
 * holds a text item: a loading placeholder, a "none found" or error message with the box disabled,
 * or a prompt followed by one item per school. A dictionary maps each item index back to its
 * school, and GetSelectedSchulId uses it to turn the selection into an Id. Selection changes are
 * forwarded through OnSelectionChanged without details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Schule_als_Staat.ApiClient;

namespace Schule_als_Staat.Ui.Shared.SharedComponents;

public partial class SelectSchuleComboBoxUserControl : UserControl
{
    /// <summary>
    /// Keys start at 1 to line up with item positions after the prompt at index 0; for example, the
    /// third school in the list sits at index 3.
    /// </summary>
    private Dictionary<int, SchuleForBasicListDto> m_comboBoxIndexSchulenDict = new();

    public event EventHandler? OnSelectionChanged;

    public SelectSchuleComboBoxUserControl()
    {
        InitializeComponent();
        // Re-raises every selection change with this control as sender, including those caused by
        // the loading code setting SelectedIndex.
        SelectSchuleComboBox.SelectionChanged += (_, _) => { OnSelectionChanged?.Invoke(this, EventArgs.Empty); };
        Loaded += OnLoaded;
    }

    ~SelectSchuleComboBoxUserControl()
    {
        SelectSchuleComboBox.SelectionChanged -= (_, _) => { OnSelectionChanged?.Invoke(this, EventArgs.Empty); };
    }

    private async void OnLoaded(object? sender, RoutedEventArgs e)
    {
        // The box stays disabled during the request, and only a successful non-empty load enables
        // it again.
        SelectSchuleComboBox.IsEnabled = false;

        List<SchuleForBasicListDto> schulenList = [];
        // Clearing first keeps stale mappings out if Loaded fires again.
        m_comboBoxIndexSchulenDict.Clear();

        SelectSchuleComboBox.Items.Clear();
        SelectSchuleComboBox.Items.Add("Schulen suchen...");
        SelectSchuleComboBox.SelectedIndex = 0;
        try
        {
            schulenList = (await SasApiClientProvider.Client.GetAllSchulenForBasicListDtoListAsync()).ToList();
            // An empty list or a failed request leaves a single message item with the box disabled.
            if (schulenList.Count == 0)
            {
                SelectSchuleComboBox.Items.Clear();
                SelectSchuleComboBox.Items.Add("Es wurden keine Schulen gefunden");
                SelectSchuleComboBox.SelectedIndex = 0;
                SelectSchuleComboBox.IsEnabled = false;
                return;
            }
        }
        catch (Exception)
        {
            SelectSchuleComboBox.Items.Clear();
            SelectSchuleComboBox.Items.Add("Ein unerwarteter Fehler ist aufgetreten");
            SelectSchuleComboBox.SelectedIndex = 0;
            SelectSchuleComboBox.IsEnabled = false;
            return;
        }

        SelectSchuleComboBox.Items.Clear();
        SelectSchuleComboBox.Items.Add("Wählen Sie eine Schule aus");
        SelectSchuleComboBox.SelectedIndex = 0;

        var counter = 1;
        foreach (var schule in schulenList)
        {
            m_comboBoxIndexSchulenDict[counter] = schule;
            ComboBoxItem cbItem = new ComboBoxItem { Content = schule.Name };
            SelectSchuleComboBox.Items.Add(cbItem);
            ++counter;
        }

        SelectSchuleComboBox.IsEnabled = true;
    }

    public int? GetSelectedSchulId()
    {
        var selectedIndex = SelectSchuleComboBox.SelectedIndex;
        // -1 means nothing is selected and 0 is the prompt or message item, so both give null.
        if (selectedIndex == -1) return null;

        if (selectedIndex == 0) return null;

        // Index n maps to the n-th school in the loaded list; for example, index 2 returns the
        // second school's Id.
        return m_comboBoxIndexSchulenDict[selectedIndex].Id;
    }
}
