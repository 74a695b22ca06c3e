using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;

namespace ValbeVio.MainGUI.DotNetBar
{
    /// <summary>
	/// DotNetBarDesignForm.cs
	/// 윈도우 폼에 DotNetBar Control을 구성할 수 있도록 해주는 기본 폼.
	/// </summary>
    public class DotNetBarDesignForm : Form
    {
        // 이벤트 처리 컨테이너
        private Container components = null;
        private DevComponents.DotNetBar.DotNetBarManager baseBarManager;

        /// <summary>
        /// DotNetBarDesignForm 생성자...
        /// </summary>
        public DotNetBarDesignForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Form의 이벤트 컨테이너 Dispose...
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Protected DotNetBar Methods

        // Form이 가지고 있는 DotNetBar의 DotNetBarManager를 얻어내는 속성
        /// <summary>
        /// Form이 가지고 있는 DotNetBar의 DotNetBarManager를 얻어내는 속성
        /// </summary>
        public virtual DevComponents.DotNetBar.DotNetBarManager BarManager
        {
            get
            {
                // The manager is found once by reflection and cached. A derived form must declare
                // a non-public instance field named "barManager" on its own type, because
                // DeclaredOnly ignores base classes.
                if (baseBarManager == null)
                {
                    // Form에서 Field 정보를 얻어옴...
                    BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

                    System.Reflection.FieldInfo MyField = this.GetType().GetField("barManager", Flags);
                    // When the field is missing nothing is cached, so the lookup runs again on
                    // every access.
                    if (MyField == null) return null;

                    // private Field를 얻어옴...
                    object MyControl = (object)MyField.GetValue(this);

                    // A field of another type gives null here without an error.
                    baseBarManager = (MyControl as DevComponents.DotNetBar.DotNetBarManager);
                }

                return baseBarManager;
            }
        }

        // Form이 가지고 있는 DotNetBar의 MainMenuBar 메뉴바를 얻어내는 속성
        /// <summary>
        /// Form이 가지고 있는 DotNetBar의 MainMenuBar 메뉴바를 얻어내는 속성
        /// </summary>
		public virtual DevComponents.DotNetBar.Bar MainMenuBar
		{
			get
			{
				if (BarManager == null) return null;

                if (BarManager.Bars == null) return null;

				// Contains is checked first, so a missing "MenuBar" returns null rather than
				// indexing the bar list.
				if (BarManager.Bars.Contains("MenuBar") == false) return null;
				return BarManager.Bars["MenuBar"];
			}
		}

        // Form이 가지고 있는 DotNetBar의 FrameMenuBar 메뉴바를 얻어내는 속성
        /// <summary>
        /// Form이 가지고 있는 DotNetBar의 FrameMenuBar 메뉴바를 얻어내는 속성
        /// </summary>
		public virtual DevComponents.DotNetBar.Bar FrameMenuBar
		{
			get
			{
				if (BarManager == null) return null;

				// There is no Contains check here as there is for MenuBar; behaviour for a missing
				// "FrameMenuBar" depends on the Bars indexer.
				return BarManager.Bars["FrameMenuBar"];
			}
        }

        // Form이 가지고 있는 DotNetBar의 MainMenuBar 메뉴바에서 FileMenu를 얻어내는 속성...
        /// <summary>
        /// Form이 가지고 있는 DotNetBar의 MainMenuBar 메뉴바에서 FileMenu를 얻어내는 속성...
        /// </summary>
        public virtual DevComponents.DotNetBar.BaseItem FileMenu
        {
            get
            {
                if (MainMenuBar == null) return null;

                if (MainMenuBar.Items.Contains("FileMenu") == true)
                {
                    return MainMenuBar.Items["FileMenu"];
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the Data Menu.
        /// </summary>
        /// <value>The data menu.</value>
        public virtual DevComponents.DotNetBar.BaseItem DataMenu
        {
            get
            {
                if (MainMenuBar == null) return null;

                if (MainMenuBar.Items.Contains("DataMenu") == true)
                {
                    return MainMenuBar.Items["DataMenu"];
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the Tools Menu.
        /// </summary>
        /// <value>The tools menu.</value>
        public virtual DevComponents.DotNetBar.BaseItem ToolsMenu
        {
            get
            {
                if (MainMenuBar == null) return null;

                if (MainMenuBar.Items.Contains("ToolsMenu") == true)
                {
                    return MainMenuBar.Items["ToolsMenu"];
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the Edit Menu.
        /// </summary>
        /// <value>The Edit menu.</value>
        public virtual DevComponents.DotNetBar.BaseItem EditMenu
        {
            get
            {
                if (MainMenuBar == null) return null;

                if (MainMenuBar.Items.Contains("EditMenu") == true)
                {
                    return MainMenuBar.Items["EditMenu"];
                }

                return null;
            }
        }

        /// <summary>
        /// 탑재된 모든 컨텍스트 메뉴를 반환.
        /// </summary>
        public virtual DevComponents.DotNetBar.ContextMenusCollection ContextMenus
        {
            get
            {
                if (BarManager == null) return null;

                return BarManager.ContextMenus;
            }
        }

        /// <summary>
        /// 탑재된 모든 Bars를 반환.
        /// </summary>
        public virtual DevComponents.DotNetBar.Bars Bars
        {
            get
            {
                if (BarManager == null) return null;

                return BarManager.Bars;
            }
        }

        /// <summary>
        /// Xml Backup을 불러오기
        /// </summary>
        /// <returns></returns>
		public virtual bool LoadDefinition()
		{
			if (BarManager == null) return false;

			// The layout file is looked up next to the assembly that defines the concrete form
			// type, not next to the running executable.
			Assembly MyAssembly = Assembly.GetAssembly(this.GetType());

			String CurrentPath = System.IO.Path.GetDirectoryName(MyAssembly.Location);

			String XmlFullName = System.IO.Path.Combine(CurrentPath, BarManager.DefinitionName);

			// True only means a load was attempted; the result of LoadDefinition is not checked.
			BarManager.LoadDefinition(XmlFullName);

			return true;
		}

        /// <summary>
        /// 메뉴키로 액세스 가능.
        /// </summary>
        /// <param name="menuName"></param>
        /// <returns></returns>
        public virtual DevComponents.DotNetBar.BaseItem GetMenu(String menuName)
        {
            // There is no null guard: when there is no menu bar, this throws instead of returning
            // null like the menu properties do.
            return MainMenuBar.Items[menuName];
        }

        /// <summary>
        /// 툴바 이름으로 액세스 가능.
        /// </summary>
        /// <param name="toolBarName"></param>
        /// <returns></returns>
        public virtual DevComponents.DotNetBar.Bar GetToolBar(String toolBarName)
        {
            // This also dereferences BarManager without checking it.
            return BarManager.Bars[toolBarName];
        }

        /// <summary>
        /// 폼에 포함된 컨트롤 찾기.
        /// </summary>
        /// <param name="controlName"></param>
        /// <returns></returns>
        public virtual Control GetControl(String controlName)
        {
            // Form에서 Field 정보를 얻어옴...
            BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

            // Only fields declared on the concrete type are found, public or not. Controls held in
            // base-class fields return null.
            System.Reflection.FieldInfo MyField = this.GetType().GetField(controlName, Flags);
            if (MyField == null) return null;

            // Field 값을 얻어옴...
            Control MyControl = MyField.GetValue(this) as Control;
            return MyControl;
        }

        #endregion Protected DotNetBar Methods

        #region Private Methods

        /// <summary>
        ///  Required designer variable... Do not modify...
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.Size = new System.Drawing.Size(300, 300);
            this.Text = "DotNetBarDesignForm";
        }

        #endregion Private Methods

    }
}
