/// <summary>
/// Contract for wizard steps: Initialize sets up the host window, and MoveNext handles Next.
/// </summary>
public interface IWizardPage {
    void MoveNext();
    void Initialize(Dalraren.Krepost.MainWindow mainWindow);
}
