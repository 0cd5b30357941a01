// Functions the client calls through IJSRuntime, in their plainest working form.

function downloadUrl(fileName, url) {
    const link = document.createElement("a");
    link.href = url;
    if (fileName) link.download = fileName;
    document.body.appendChild(link);
    link.click();
    link.remove();
}

// Content arrives base64-encoded.
window.saveAsFile = (fileName, base64Content) =>
    downloadUrl(fileName, "data:application/octet-stream;base64," + base64Content);

// Content arrives as a byte array (Uint8Array) with its MIME type.
window.SaveFileUsingTypedContent = (fileName, content, contentType) => {
    const url = URL.createObjectURL(new Blob([content], { type: contentType }));
    downloadUrl(fileName, url);
    setTimeout(() => URL.revokeObjectURL(url), 10000);
};

window.SaveFileUsingPresignedURL = (url) => downloadUrl(null, url);

window.OpenInNewTab = (url) => window.open(url, "_blank");

window.TriggerFileSelection = (inputId) => document.getElementById(inputId)?.click();

// True when the product's web server answers over HTTP within 3 seconds.
window.IsHttpWebServerReachable = async (ipAddress) => {
    try {
        await fetch("http://" + ipAddress, { mode: "no-cors", signal: AbortSignal.timeout(3000) });
        return true;
    } catch {
        return false;
    }
};

window.CheckInternetConnection = () => navigator.onLine;

// No service worker is installed, so no update notification ever comes.
window.registerForUpdateAvailableNotification = () => { };

// Map: no map library is loaded; the map container lists the products with a position.
const wmMap = { dotNetRef: null, connectionRef: null, modalRef: null, center: { lat: 0, lng: 0 }, zoom: 1, markers: [] };
window.isTableVisible = false;

window.InitMapDotNetReference = (ref) => { wmMap.dotNetRef = ref; };
window.InitConnectionDotNetReference = (ref) => { wmMap.connectionRef = ref; };
window.InitMapModalDotNetReference = (ref) => { wmMap.modalRef = ref; };

function drawMarkers() {
    const container = document.getElementById("WmMap");
    if (!container) return;
    container.innerHTML = "";
    const list = document.createElement("ul");
    for (const marker of wmMap.markers) {
        const item = document.createElement("li");
        item.className = "pointer";
        const status = marker.product?.gnssStatus ?? marker.Product?.GnssStatus ?? {};
        const id = marker.product?.uniqueId ?? marker.Product?.UniqueId;
        item.textContent = (id ?? "") + " (" + (status.latitude ?? status.Latitude) + ", " + (status.longitude ?? status.Longitude) + ")";
        item.onclick = () => wmMap.dotNetRef?.invokeMethodAsync("OnProductDetailRequested", id);
        list.appendChild(item);
    }
    container.appendChild(list);
}

window.CreateMap = () => drawMarkers();
window.RefreshProductMarkers = (markers) => { wmMap.markers = markers ?? []; drawMarkers(); };
window.RefreshMapSize = () => { };
window.RefreshMapViewTable = () => {
    window.isTableVisible = !window.isTableVisible;
    const table = document.getElementById("savedViews");
    if (table) table.style.display = window.isTableVisible ? "" : "none";
};
window.GetCenter = () => wmMap.center;
window.GetZoom = () => wmMap.zoom;

window.InitializeMapModal = (divId, latitude, longitude, zoom, productId) => {
    wmMap.center = { lat: latitude, lng: longitude };
    wmMap.zoom = zoom;
    const div = document.getElementById(divId);
    if (div) div.textContent = "Position of " + productId + ": " + latitude + ", " + longitude;
};
window.RemoveMapModal = () => { };
