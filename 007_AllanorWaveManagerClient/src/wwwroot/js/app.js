// Global functions the client calls through IJSRuntime (plainest working form).

// ---- Files ----

function downloadBlob(fileName, blob) {
    const url = URL.createObjectURL(blob);
    const link = document.createElement('a');
    link.href = url;
    link.download = fileName;
    document.body.appendChild(link);
    link.click();
    link.remove();
    URL.revokeObjectURL(url);
}

// content: byte[] from .NET, received as a Uint8Array.
window.SaveFileUsingTypedContent = (fileName, content, contentType) =>
    downloadBlob(fileName, new Blob([content], { type: contentType }));

// content: base64 string.
window.saveAsFile = (fileName, base64Content) => {
    const bytes = Uint8Array.from(atob(base64Content), c => c.charCodeAt(0));
    downloadBlob(fileName, new Blob([bytes], { type: 'application/octet-stream' }));
};

window.SaveFileUsingPresignedURL = (url) => {
    const link = document.createElement('a');
    link.href = url;
    link.download = '';
    document.body.appendChild(link);
    link.click();
    link.remove();
};

// Opens the file picker of the hidden InputFile with this id.
window.TriggerFileSelection = (elementId) => document.getElementById(elementId).click();

// ---- Product web server ----

// True when http://ip answers at all (an opaque no-cors answer counts); false on error or after 3 s.
window.IsHttpWebServerReachable = async (ipAddress) => {
    const controller = new AbortController();
    const timer = setTimeout(() => controller.abort(), 3000);
    try {
        await fetch('http://' + ipAddress, { mode: 'no-cors', signal: controller.signal });
        return true;
    } catch {
        return false;
    } finally {
        clearTimeout(timer);
    }
};

window.OpenInNewTab = (url) => window.open(url, '_blank');

// ---- .NET references ----

window.InitMapDotNetReference = (dotNetReference) => { window.mapDotNetReference = dotNetReference; };
window.InitConnectionDotNetReference = (dotNetReference) => { window.connectionDotNetReference = dotNetReference; };
window.InitMapModalDotNetReference = (dotNetReference) => { window.mapModalDotNetReference = dotNetReference; };

// Called from the marker popup markup built by ProductViewPage.GetMarkerContent.
window.OnProductDetailRequested = (uniqueId) =>
    window.mapDotNetReference.invokeMethodAsync('OnProductDetailRequested', uniqueId);

// ---- Map ----
// Stand-in for a map library (none is available here): the map is a plain box standing for the
// whole world in an equirectangular projection; products are positioned elements on it, a click
// sets the view centre, and the saved views are listed in the #savedViews table.

const mapView = { lat: 48.80686346108519, lng: 30.585937500000004, zoom: 2 };
window.isTableVisible = false;

function createPlainMap(container, onClick) {
    // Other children of the container stay: Blazor owns them.
    container.querySelectorAll(':scope > .plain-map').forEach(m => m.remove());
    const map = document.createElement('div');
    map.className = 'plain-map';
    map.addEventListener('click', (e) => {
        if (e.target !== map) return;
        const box = map.getBoundingClientRect();
        const lng = (e.clientX - box.left) / box.width * 360 - 180;
        const lat = 90 - (e.clientY - box.top) / box.height * 180;
        onClick(lat, lng);
    });
    container.appendChild(map);
    return map;
}

function placeOnMap(element, lat, lng) {
    element.style.left = ((lng + 180) / 360 * 100) + '%';
    element.style.top = ((90 - lat) / 180 * 100) + '%';
}

window.CreateMap = () => {
    const container = document.getElementById('WmMap');
    const map = createPlainMap(container, (lat, lng) => { mapView.lat = lat; mapView.lng = lng; });
    const addView = document.createElement('button');
    addView.type = 'button';
    addView.className = 'btn btn-sm btn-light plain-map-button';
    addView.textContent = 'Add view';
    addView.onclick = () => window.mapDotNetReference.invokeMethodAsync('OnAddMapViewRequested');
    map.appendChild(addView);
    window.isTableVisible = document.getElementById('savedViews') !== null;
    return window.RefreshMapViewTable();
};

// mapProducts: MapProductVM list ({ product: { uniqueId, gnssStatus: { latitude, longitude } }, iconContent, htmlContent }).
window.RefreshProductMarkers = (mapProducts) => {
    const map = document.querySelector('#WmMap .plain-map');
    if (!map) return;
    map.querySelectorAll('.plain-map-marker').forEach(m => m.remove());
    for (const mapProduct of mapProducts) {
        const lat = parseFloat(mapProduct.product.gnssStatus.latitude);
        const lng = parseFloat(mapProduct.product.gnssStatus.longitude);
        if (isNaN(lat) || isNaN(lng)) continue;
        const marker = document.createElement('div');
        marker.className = 'plain-map-marker';
        marker.innerHTML = mapProduct.iconContent;
        placeOnMap(marker, lat, lng);
        const popup = document.createElement('div');
        popup.className = 'plain-map-popup d-none';
        popup.innerHTML = mapProduct.htmlContent;
        marker.appendChild(popup);
        marker.addEventListener('click', (e) => {
            if (!popup.contains(e.target)) popup.classList.toggle('d-none');
        });
        map.appendChild(marker);
    }
};

// Markers are placed in percent, so a new size needs nothing.
window.RefreshMapSize = () => { };

window.RefreshMapViewTable = async () => {
    const body = document.querySelector('#savedViews tbody');
    if (!body) return;
    const mapViews = await window.mapDotNetReference.invokeMethodAsync('GetAllUserMapView');
    body.innerHTML = '';
    for (const mapView of mapViews || []) {
        const row = body.insertRow();
        row.insertCell().textContent = mapView.name;
        row.insertCell().textContent = mapView.longitude;
        row.insertCell().textContent = mapView.latitude;
        const actions = row.insertCell();
        const show = document.createElement('button');
        show.type = 'button';
        show.className = 'btn btn-sm btn-light';
        show.textContent = 'Show';
        show.onclick = () => window.SetMapView(mapView.latitude, mapView.longitude, mapView.zoom);
        const remove = document.createElement('button');
        remove.type = 'button';
        remove.className = 'btn btn-sm btn-light';
        remove.textContent = 'Delete';
        remove.onclick = () => window.mapDotNetReference.invokeMethodAsync('OnDeleteMapViewRequested', mapView.id);
        actions.append(show, remove);
    }
};

window.SetMapView = (lat, lng, zoom) => { mapView.lat = lat; mapView.lng = lng; mapView.zoom = zoom; };
window.GetCenter = () => ({ lat: mapView.lat, lng: mapView.lng });
window.GetZoom = () => mapView.zoom;

// The stand-in map needs nothing from the internet.
window.CheckInternetConnection = () => true;

// Map of MapModalComponent: a click reports the clicked position to OpenModal.
window.InitializeMapModal = (divId, lat, lng, zoom, productId) => {
    const map = createPlainMap(document.getElementById(divId),
        (clickLat, clickLng) => window.mapModalDotNetReference.invokeMethodAsync('OpenModal', clickLat, clickLng));
    const centre = document.createElement('div');
    centre.className = 'plain-map-marker';
    centre.textContent = '+';
    placeOnMap(centre, lat, lng);
    map.appendChild(centre);
};

window.RemoveMapModal = () => { window.mapModalDotNetReference = null; };

// ---- App updates ----

// Shows the #update-available notice when a service worker finds a newer version; this app
// registers no service worker, so without one there is nothing to watch.
window.registerForUpdateAvailableNotification = async () => {
    if (!('serviceWorker' in navigator)) return;
    const registration = await navigator.serviceWorker.getRegistration();
    if (!registration) return;
    registration.onupdatefound = () => document.getElementById('update-available').classList.remove('d-none');
};

// ---- Bootstrap data attributes used by the markup (dropdowns, collapse) ----

document.addEventListener('click', (e) => {
    const toggle = e.target.closest('[data-bs-toggle="dropdown"], [data-bs-toggle="collapse"]');
    document.querySelectorAll('.dropdown-menu.show').forEach(menu => {
        if (!toggle || menu.previousElementSibling !== toggle) menu.classList.remove('show');
    });
    if (!toggle) return;
    const target = toggle.dataset.bsToggle === 'dropdown'
        ? toggle.nextElementSibling
        : document.querySelector(toggle.dataset.target || toggle.dataset.bsTarget);
    if (target) target.classList.toggle('show');
});
