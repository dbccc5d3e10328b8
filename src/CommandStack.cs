/*
 * Keeps the undo and redo history as two untyped stacks of CommandInfo records. Each record names
 * the element acted on, the kind of step and an argument array whose layout the caller sets. Table
 * steps also keep the inner grid, and batch-data steps keep the data tables from before and after
 * the step.
 */
using System.Collections;
using System.Data;
using System.Windows;

namespace RenviRo
{
    /// <summary>
    /// 撤销/重做记录。Undo* 处理弹出撤销记录后 AddRedo,Redo* 处理弹出重做记录后 AddUndo,
    /// 所以两个 Add 都只压栈,不清另一个栈(关闭布局时 MainWindow 清空两栈)
    /// </summary>
    public static class CommandStack
    {
        /// <summary>
        /// Stack is non-generic, so a popped item must be cast to CommandInfo.
        /// </summary>
        public static Stack UndoStack { get; set; } = new Stack();

        public static Stack RedoStack { get; set; } = new Stack();

        /// <summary>
        /// 元素的一步操作,Object 为该操作的参数(位移、大小、角度等,按调用处顺序)
        /// </summary>
        public static void AddUndo(FrameworkElement element, CommandTypes type, params object[] args)
        {
            // args is stored as passed; when no extra arguments are given it is an empty array,
            // not null.
            UndoStack.Push(new CommandInfo { Felement = element, CommandType = type, Object = args });
        }

        public static void AddRedo(FrameworkElement element, CommandTypes type, params object[] args)
        {
            RedoStack.Push(new CommandInfo { Felement = element, CommandType = type, Object = args });
        }

        /// <summary>
        /// 表格属性:另记表格内的 Grid
        /// </summary>
        public static void AddUndoTable(FrameworkElement element, FrameworkElement gridTable, CommandTypes type, params object[] args)
        {
            // Same as AddUndo, but also stores the grid inside the table so table property steps
            // can reach it.
            UndoStack.Push(new CommandInfo { Felement = element, gridTable = gridTable, CommandType = type, Object = args });
        }

        public static void AddRedoTable(FrameworkElement element, FrameworkElement gridTable, CommandTypes type, params object[] args)
        {
            RedoStack.Push(new CommandInfo { Felement = element, gridTable = gridTable, CommandType = type, Object = args });
        }

        /// <summary>
        /// 批量读入数据:另记读入前后的数据表
        /// </summary>
        public static void AddSerializeUndo(FrameworkElement element, CommandTypes type, DataTable oldDt, DataTable newDt, params object[] args)
        {
            UndoStack.Push(new CommandInfo { Felement = element, CommandType = type, oldDt = oldDt, newDt = newDt, Object = args });
        }

        public static void AddSerializeRedo(FrameworkElement element, CommandTypes type, DataTable oldDt, DataTable newDt, params object[] args)
        {
            RedoStack.Push(new CommandInfo { Felement = element, CommandType = type, oldDt = oldDt, newDt = newDt, Object = args });
        }
    }

    /// <summary>
    /// 一条撤销/重做记录
    /// </summary>
    public class CommandInfo
    {
        public CommandTypes CommandType { get; set; }

        public FrameworkElement Felement { get; set; }

        /// <summary>
        /// The order and types of these values depend on CommandType and on the caller that
        /// recorded them; nothing here checks them.
        /// </summary>
        public object[] Object { get; set; }

        /// <summary>
        /// Set only by the Table variants and null in other records.
        /// </summary>
        public FrameworkElement gridTable { get; set; }

        /// <summary>
        /// oldDt and newDt are set only by the Serialize variants and are null in records made by
        /// the other Add methods.
        /// </summary>
        public DataTable oldDt { get; set; }

        public DataTable newDt { get; set; }
    }

    public enum CommandTypes
    {
        Add,
        Delete,
        Move,
        Zoom,
        Rotate,
        Transparency,
        Brightness,
        PanelIndex,
        RichTextBoxEdit,
        EditRtbProperty,
        EditImageProperty,
        EditTableProperty,
        EditBarCodeProperty,
        TextFontFamily,
        TextFontSize,
        AddSerialize,
        DeleteSerialize
    }
}
