using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;

// 組件的一般資訊是由下列的屬性集控制。
// 變更這些屬性集的值即可修改組件的相關資訊。

[assembly: AssemblyTitle("MPbinary")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("MPbinary")]
[assembly: AssemblyCopyright("Copyright ©  2017")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]

// 將 ComVisible 設定為 false 可讓組件中的類型
// 對 COM 元件而言為不可見。如果您需要存取組件中的類型
// 則請將此類型上的 ComVisible 屬性設定為 true。
[assembly: ComVisible(false)]

[assembly: ThemeInfo(
    ResourceDictionaryLocation.None, //主題特定資源字典所在位置
    //(當資源未在頁面，
    // 或應用程式資源字典中等找到時，便會使用此

    ResourceDictionaryLocation.SourceAssembly //泛用資源字典所在位置
    //(當資源未在頁面，
    // 應用程式或任何主題特定資源字典中
    // 等找到時，便會使用此
)]
