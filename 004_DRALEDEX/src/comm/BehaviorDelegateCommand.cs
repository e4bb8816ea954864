using System;
using System.Windows.Input;

namespace DRALEDEX.comm
{
    /// <summary>
    /// MVVMパターンでのcommand向けに、入力ジェスチャーを保持できるようにするためのCommand
    /// </summary>
    class BehaviorDelegateCommand : ICommand
    {
        /// <summary>
        /// Required, because Execute invokes it without a null check.
        /// </summary>
        private Action<object> _executeDelegate;

        /// <summary>
        /// May be null, which the single-argument constructor uses to mean no execution
        /// restriction.
        /// </summary>
        private Func<object, bool> _canExecuteDelegate;

        /// <summary>
        /// ショートカットキー
        /// </summary>
        public Key GestureKey { get; set; }

        /// <summary>
        /// 修飾キー
        /// </summary>
        public ModifierKeys GestureModifier { get; set; }

        /// <summary>
        /// マウスジェスチャーのモード
        /// </summary>
        public MouseAction MouseGesture { get; set; }

        /// <summary>
        /// メニューに表示するジェスチャー文言
        /// </summary>
        public String InputGestureText { get; set; }

        /// <summary>
        /// Executeのみcommandを作成します。 
        /// </summary>
        /// <param name="executeDelegate">Execute</param>
        public BehaviorDelegateCommand(Action<object> executeDelegate)
            : this(executeDelegate, null)
        {
        }

        /// <summary>
        /// Executeと、Executeを実行していいか判定する処理を作成します。
        /// </summary>
        /// <param name="executeDelegate">Execute </param>
        /// <param name="canExecuteDelegate">実行可能かどうか判定</param>
        public BehaviorDelegateCommand(Action<object> executeDelegate, Func<object, bool> canExecuteDelegate)
        {
            this._executeDelegate = executeDelegate;
            this._canExecuteDelegate = canExecuteDelegate;
        }
        /// <summary>
        /// ICommandの実行メソッドです。Execute delegateに引数をそのまま渡して実行する
        /// </summary>
        /// <param name="parameter">パラメーター</param>
        public void Execute(object parameter)
        {
            // The parameter is passed through unchanged, so the execute delegate must have been
            // non-null at construction.
            this._executeDelegate(parameter);
        }

        /// <summary>
        /// ICommandのCanExecuteメソッド
        /// </summary>
        /// <param name="parameter">パラメーター</param>
        public bool CanExecute(object parameter)
        {
            // A null check delegate means the command is always executable; otherwise that
            // delegate decides, receiving the same parameter passed to CanExecute.
            return this._canExecuteDelegate == null || this._canExecuteDelegate(parameter);
        }

        /// <summary>
        /// ICommand実行可能化判定が更新されるときの処理
        /// </summary>
        public event EventHandler CanExecuteChanged;

    }
}
