namespace Nonlinear.Atlanta.MVVM
{
  using System;
  using System.Windows.Input;

  /// <summary>
  /// A command that hands its parameter to an action and can always execute.
  /// </summary>
  public class RelayCommand : ICommand
  {
    private readonly Action<object> execute;

    public RelayCommand(Action<object> execute)
    {
      this.execute = execute;
    }

    /// <summary>
    /// Never raised, because the command can always execute.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
      add { }
      remove { }
    }

    public bool CanExecute(object parameter)
    {
      return true;
    }

    public void Execute(object parameter)
    {
      this.execute(parameter);
    }
  }
}
