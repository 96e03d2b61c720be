window.dashboardVersion = "1.1.0";
