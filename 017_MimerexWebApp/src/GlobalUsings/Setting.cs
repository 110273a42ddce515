// Program names LibraryLifecycle through its namespace, as Setting.LibraryLifecycle
global using Setting = Mimerex.API.Setting;
