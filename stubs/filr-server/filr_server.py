#!/usr/bin/env python3
"""Stand-in for the Filr server, which can't be had here (stubs/ of this project).

A small HTTPS server for the part of the Filr REST API that WebServiceClient calls. Its data is
an in-memory model loaded from seed/seed.json at start; every answer is computed from that model,
and writes change it for the life of the process. Standard library only.

    python3 stubs/filr-server/filr_server.py --port 8443 [--cert-dir DIR]
"""
import argparse, base64, email.utils, fnmatch, http.server, json, os, re, ssl
import subprocess, tempfile, threading, time, urllib.parse

HERE = os.path.dirname(os.path.abspath(__file__))
SEED = os.path.join(HERE, 'seed')
LOCK = threading.Lock()
M = {}  # the model: lists of users, groups, workspaces, definitions, folders, entries, replies, shares
KINDS = {'folder': ('folders', '/folders/'), 'folder_entry': ('entries', '/folder_entries/'),
         'user': ('users', '/users/'), 'group': ('groups', '/groups/'), 'reply': ('replies', '/replies/'),
         'workspace': ('workspaces', '/workspaces/'), 'definition': ('definitions', '/definitions/'),
         'share': ('shares', '/shares/')}
PLURAL = {'folders': 'folder', 'folder_entries': 'folder_entry', 'replies': 'reply', 'shares': 'share'}


class HttpError(Exception):
    def __init__(self, status, code, message):
        Exception.__init__(self, message)
        self.status, self.code = status, code


def load(path):
    with open(path) as f:
        M.update(json.load(f))
    now = int(time.time())
    for kind in KINDS.values():
        for obj in M[kind[0]]:
            obj['modified'] = now
    M['next_id'] = 1 + max(o['id'] for k in KINDS.values() for o in M[k[0]])


def new_id():
    M['next_id'] += 1
    return M['next_id'] - 1


def find(kind, oid):
    for obj in M[KINDS[kind][0]]:
        if str(obj['id']) == str(oid):
            return obj
    raise HttpError(404, 'NOT_FOUND', 'No %s with id %s' % (kind, oid))


def link(rel, href):
    return {'rel': rel, 'href': href}


def ref(kind, oid):
    return {'type': kind, 'id': oid, 'href': KINDS[kind][1] + str(oid)}


# ---- access -----------------------------------------------------------------------------------

def in_recipient(user, recipient):
    if recipient['type'] == 'group':
        return user['id'] in find('group', recipient['id'])['members']
    return recipient['id'] == user['id']


def role(user, kind, obj):
    """The current user's role on a folder or entry: owner, else the share of it or of a parent."""
    while obj is not None:
        if obj.get('owner') == user['id']:
            return 'OWNER'
        for share in M['shares']:
            entity = share['shared_entity']
            if entity['type'] == kind and entity['id'] == obj['id'] and in_recipient(user, share['recipient']):
                return share['access']['role']
        parent = obj.get('folder', obj.get('parent'))
        kind, obj = 'folder', next((f for f in M['folders'] if f['id'] == parent), None)
    return 'NONE'


def visible(user, kind, obj):
    return role(user, kind, obj) != 'NONE'


def get_visible(user, kind, oid):
    obj = find(kind, oid)
    if not visible(user, kind, obj):
        raise HttpError(403, 'ACCESS_DENIED', 'No access to %s %s' % (kind, oid))
    return obj


# ---- JSON of the model ------------------------------------------------------------------------

def entity(kind, obj, *links):
    href = KINDS[kind][1] + str(obj['id'])
    return {'id': obj['id'], 'title': obj['title'], 'href': href, 'links': [link(r, href + s) for r, s in links]}


def user_json(user, me):
    out = entity('user', user)
    out.update(name=user['name'], email=user['email'])
    if user is me:
        out['links'].append(link('shared_by_me', '/self/shared_by_me'))
    return out


def group_json(group):
    out = entity('group', group)
    out['name'] = group['name']
    return out


def folder_json(folder):
    return entity('folder', folder, ('child_library_folders', '/library_folders'),
                  ('child_library_files', '/library_files'), ('access', '/access'), ('shares', '/shares'))


def entry_json(entry):
    return entity('folder_entry', entry, ('replies', '/replies'), ('access', '/access'),
                  ('content', '/content'), ('shares', '/shares'))


def reply_json(reply):
    return entity('reply', reply, ('replies', '/replies'))


def share_json(share):
    out = {k: share[k] for k in ('id', 'comment', 'days_to_expire', 'access')}
    out.update(href='/shares/%d' % share['id'], links=[link('email_link', '/shares/%d/email_link' % share['id'])])
    out['shared_entity'] = ref(share['shared_entity']['type'], share['shared_entity']['id'])
    out['recipient'] = ref(share['recipient']['type'], share['recipient']['id'])
    out['sharer'] = {'id': share['sharer']['id'], 'href': '/users/%d' % share['sharer']['id']}
    return out


def page(items, query):
    first = int(query.get('first', ['0'])[0])
    count = int(query.get('count', [str(len(items))])[0])
    shown = items[first:first + count]
    return {'first': first, 'count': len(shown), 'total': len(items), 'items': shown}


def matches(obj, query, key):
    pattern = query.get(key, ['*'])[0].lower()
    return any(fnmatch.fnmatch(str(obj.get(f, '')).lower(), pattern) for f in ('name', 'title', 'email'))


def by_ids(kind, query):
    return [obj for obj in M[KINDS[kind][0]] if 'id' not in query or str(obj['id']) in query['id']]


# ---- handlers: (request, user, query, body, *path groups) -> (status, JSON, modified time) ------

def root(rq, me, q, b):
    names = ('binders', 'definitions', 'folders', 'folder_entries', 'groups', 'release_info', 'self', 'shares',
             'users', 'workspaces', 'zone_config')
    return {'href': '/', 'links': [link(name, '/' + name) for name in names]}


def collection(kind, render):
    return lambda rq, me, q, b: page([render(o) for o in M[KINDS[kind][0]]], q)


def one(kind, render):
    def handler(rq, me, q, b, oid):
        obj = get_visible(me, kind, oid) if kind in ('folder', 'folder_entry') else find(kind, oid)
        return 200, render(obj), obj['modified']
    return handler


def binders(rq, me, q, b):
    return page([entity('workspace', w) for w in M['workspaces']] +
                [folder_json(f) for f in M['folders'] if visible(me, 'folder', f)], q)


def binder(rq, me, q, b, oid):
    if any(str(w['id']) == oid for w in M['workspaces']):
        return one('workspace', lambda w: entity('workspace', w))(rq, me, q, b, oid)
    return one('folder', folder_json)(rq, me, q, b, oid)


def self_binder(rq, me, q, b, name):
    if name == 'my_files':
        return one('folder', folder_json)(rq, me, q, b, me.get('home'))
    if name == 'shared_by_me':
        return {'id': me['id'], 'title': 'Shared by me', 'href': '/self/shared_by_me',
                'links': [link('child_library_files', '/self/shared_by_me/library_files'),
                          link('child_library_folders', '/self/shared_by_me/library_folders')]}
    raise HttpError(404, 'NOT_FOUND', 'No binder %s' % name)


def shared_by_me(rq, me, q, b, what):
    items = []
    for share in M['shares']:
        entity_ref, kind = share['shared_entity'], share['shared_entity']['type']
        if share['sharer']['id'] == me['id'] and (what == 'files' or kind == 'folder'):
            obj = find(kind, entity_ref['id'])
            item = folder_json(obj) if kind == 'folder' else entry_json(obj)
            if item not in items:
                items.append(item)
    return page(items, q)


def users(rq, me, q, b):
    found = [u for u in by_ids('user', q) if matches(u, q, 'keyword')]
    return page([user_json(u, me) for u in found], q)


def principals(rq, me, q, b):
    found = [user_json(u, me) for u in M['users'] if matches(u, q, 'keyword')]
    if q.get('included_groups', ['false'])[0] == 'true':
        found += [group_json(g) for g in M['groups'] if matches(g, q, 'keyword')]
    return page(found, q)


def update_user(rq, me, q, b, oid):
    user = find('user', oid)
    for key in ('title', 'name', 'email'):
        if b.get(key) is not None:
            user[key] = b[key]
    user['modified'] = int(time.time())
    return user_json(user, me)


def user_attachments(rq, me, q, b, oid):
    # IWebServiceImpl.GetUserAttachments takes the answer as a string: the list's JSON text, sent as a JSON string
    return json.dumps(page([entry_json(e) for e in M['entries'] if e['owner'] == find('user', oid)['id']], q))


def user_groups(rq, me, q, b, oid):
    uid = find('user', oid)['id']
    return page([group_json(g) for g in M['groups'] if uid in g['members']], q)


def groups(rq, me, q, b):
    return page([group_json(g) for g in by_ids('group', q) if matches(g, q, 'name')], q)


def visible_list(kind, render, test=lambda obj, oid: True):
    def handler(rq, me, q, b, oid=None):
        if oid is not None:
            get_visible(me, 'folder', oid)
        return page([render(o) for o in M[KINDS[kind][0]] if visible(me, kind, o) and test(o, oid)], q)
    return handler


def child_of(obj, oid):
    return str(obj.get('folder', obj.get('parent'))) == oid


def access(rq, me, q, b, kind, oid):
    return {'role': role(me, kind, get_visible(me, kind, oid))}


def entity_shares(rq, me, q, b, kind, oid):
    obj = get_visible(me, kind, oid)
    return page([share_json(s) for s in M['shares'] if s['shared_entity'] == {'type': kind, 'id': obj['id']}], q)


def add_share(rq, me, q, b, kind, oid):
    obj = get_visible(me, kind, oid)
    recipient = b.get('recipient') or {}
    if recipient.get('type') not in ('user', 'group'):
        raise HttpError(400, 'BAD_REQUEST', 'A share needs a user or group recipient')
    find(recipient['type'], recipient.get('id'))
    share = {'id': new_id(), 'shared_entity': {'type': kind, 'id': obj['id']}, 'sharer': {'id': me['id']},
             'recipient': {'type': recipient['type'], 'id': recipient['id']},
             'access': {'role': (b.get('access') or {}).get('role') or 'VIEWER'},
             'comment': b.get('comment'), 'days_to_expire': b.get('days_to_expire') or 0,
             'notified': q.get('notify') == ['true'], 'modified': int(time.time())}
    M['shares'].append(share)
    return 201, share_json(share), None


def modify_share(rq, me, q, b, oid):
    share = find('share', oid)
    for key in ('comment', 'days_to_expire', 'access'):
        if b.get(key) is not None:
            share[key] = b[key]
    share.update(notified=q.get('notify') == ['true'], modified=int(time.time()))
    return share_json(share)


def email_link(rq, me, q, b, oid):
    share = find('share', oid)
    if not b.get('emails'):
        raise HttpError(400, 'BAD_REQUEST', 'No email address given')
    share.setdefault('emailed_to', []).extend(b['emails'])
    return share_json(share)


def shares_of(key):
    def handler(rq, me, q, b, oid):
        user = find('user', oid)
        test = (lambda s: s['sharer']['id'] == user['id']) if key == 'by' else (
            lambda s: in_recipient(user, s['recipient']))
        return page([share_json(s) for s in M['shares'] if test(s)], q)
    return handler


def file_request(rq, me, q, b, oid):
    folder = get_visible(me, 'folder', oid)
    if not isinstance(b, list) or not b or not all(isinstance(r, dict) and r.get('email') for r in b):
        raise HttpError(400, 'BAD_REQUEST', 'A file request is a list of {"email": ...}')
    folder.setdefault('file_requests', []).extend(r['email'] for r in b)
    return 'Sent %d file requests' % len(b)


def add_reply(rq, me, q, b, kind, oid):
    parent = get_visible(me, kind, oid) if kind == 'folder_entry' else find(kind, oid)
    reply = {'id': new_id(), 'title': b.get('title') or '', 'parent': [kind, parent['id']],
             'owner': me['id'], 'modified': int(time.time())}
    M['replies'].append(reply)
    return 201, reply_json(reply), None


def content(rq, me, q, b, oid):
    entry = get_visible(me, 'folder_entry', oid)
    with open(os.path.join(SEED, 'files', entry['file']), 'rb') as f:
        return 200, f.read(), entry['modified']


def delete(rq, me, q, b, kind, oid):
    obj = find(kind, oid) if kind == 'share' else get_visible(me, kind, oid)
    if kind == 'folder':
        for child in [o for o in M['folders'] + M['entries'] if child_of(o, oid)]:
            delete(rq, me, q, b, 'folder' if child in M['folders'] else 'folder_entry', str(child['id']))
    M[KINDS[kind][0]].remove(obj)
    M['shares'] = [s for s in M['shares'] if s is not obj and s['shared_entity'] != {'type': kind, 'id': obj['id']}]
    return 204, None, None


def kinded(handler):
    """Reads the kind of the object from the plural in the path: /folders/{id}/..., /folder_entries/{id}/..."""
    return lambda rq, me, q, b, plural, oid: handler(rq, me, q, b, PLURAL[plural], oid)


ID = r'([^/]+)'
OWNER = '(folders|folder_entries)/' + ID
ROUTES = [(method, re.compile('^/rest' + path + '/?$'), handler) for method, path, handler in [
    ('GET', '', root),
    ('GET', '/release_info', lambda rq, me, q, b: M['release_info']),
    ('GET', '/zone_config', lambda rq, me, q, b: M['zone_config']),
    ('GET', '/definitions', collection('definition', lambda o: entity('definition', o))),
    ('GET', '/definitions/' + ID, one('definition', lambda o: entity('definition', o))),
    ('GET', '/binders', binders),
    ('GET', '/binders/' + ID, binder),
    ('GET', '/workspaces', collection('workspace', lambda o: entity('workspace', o))),
    ('GET', '/workspaces/' + ID, one('workspace', lambda o: entity('workspace', o))),
    ('GET', '/self', lambda rq, me, q, b: (200, user_json(me, me), me['modified'])),
    ('GET', '/self/shared_by_me/library_(files|folders)', shared_by_me),
    ('GET', '/self/' + ID, self_binder),
    ('GET', '/users', users),
    ('GET', '/users/' + ID, lambda rq, me, q, b, oid: one('user', lambda u: user_json(u, me))(rq, me, q, b, oid)),
    ('PUT', '/users/' + ID, update_user),
    ('GET', '/users/' + ID + '/attachments', user_attachments),
    ('GET', '/users/' + ID + '/groups', user_groups),
    ('GET', '/principals', principals),
    ('GET', '/groups', groups),
    ('GET', '/groups/' + ID, one('group', group_json)),
    ('GET', '/folders', visible_list('folder', folder_json)),
    ('GET', '/folders/' + ID, one('folder', folder_json)),
    ('GET', '/folders/' + ID + '/library_folders', visible_list('folder', folder_json, child_of)),
    ('GET', '/folders/' + ID + '/library_files', visible_list('folder_entry', entry_json, child_of)),
    ('POST', '/folders/' + ID + '/file_request', file_request),
    ('GET', '/folder_entries', visible_list('folder_entry', entry_json)),
    ('GET', '/folder_entries/' + ID, one('folder_entry', entry_json)),
    ('GET', '/folder_entries/' + ID + '/content', content),
    ('DELETE', '/(folders|folder_entries|shares)/' + ID, kinded(delete)),
    ('GET', '/' + OWNER + '/access', kinded(access)),
    ('GET', '/' + OWNER + '/shares', kinded(entity_shares)),
    ('POST', '/' + OWNER + '/shares', kinded(add_share)),
    ('POST', '/(folder_entries|replies)/' + ID + '/replies', kinded(add_reply)),
    ('GET', '/replies/' + ID, one('reply', reply_json)),
    ('GET', '/shares/by_user/' + ID, shares_of('by')),
    ('GET', '/shares/with_user/' + ID, shares_of('with')),
    ('GET', '/shares/' + ID, one('share', share_json)),
    ('POST', '/shares/' + ID, modify_share),
    ('POST', '/shares/' + ID + '/email_link', email_link),
]]


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def authenticate(self):
        try:
            scheme, encoded = self.headers.get('Authorization', '').split(' ', 1)
            name, password = base64.b64decode(encoded).decode('utf-8').split(':', 1)
        except ValueError:
            name = password = scheme = None
        for user in M['users']:
            if scheme == 'Basic' and user['name'] == name and user['password'] == password:
                return user
        raise HttpError(401, 'UNAUTHORIZED', 'Wrong or missing user name or password')

    def serve(self):
        parts = urllib.parse.urlsplit(self.path)
        path, query = urllib.parse.unquote(parts.path), urllib.parse.parse_qs(parts.query)
        raw = self.rfile.read(int(self.headers.get('Content-Length') or 0))
        try:
            with LOCK:
                me = self.authenticate()
                try:
                    body = json.loads(raw) if raw.strip() else {}
                except ValueError:
                    raise HttpError(400, 'BAD_REQUEST', 'The body is not JSON')
                for method, pattern, handler in ROUTES:
                    match = pattern.match(path)
                    if match and method == self.command:
                        result = handler(self, me, query, body, *match.groups())
                        break
                else:
                    raise HttpError(404, 'NOT_FOUND', 'No route for %s %s' % (self.command, path))
            status, data, modified = result if isinstance(result, tuple) else (200, result, None)
            since = self.headers.get('If-Modified-Since')
            if modified and since and modified <= email.utils.parsedate_to_datetime(since).timestamp():
                status, data = 304, None
            self.send(status, data, modified)
        except HttpError as error:
            self.send(error.status, {'code': error.code, 'message': str(error)}, None)
        except (AttributeError, KeyError, TypeError, ValueError) as error:
            self.send(400, {'code': 'BAD_REQUEST', 'message': 'Bad request: %r' % error}, None)

    do_GET = do_POST = do_PUT = do_DELETE = serve

    def send(self, status, data, modified):
        if isinstance(data, bytes):
            kind = 'application/octet-stream'
        else:
            kind, data = 'application/json', b'' if data is None else json.dumps(data).encode('utf-8')
        self.send_response(status)
        if status != 304:
            self.send_header('Content-Type', kind)
            self.send_header('Content-Length', str(len(data)))
        if modified:
            self.send_header('Last-Modified', email.utils.formatdate(modified, usegmt=True))
        if status == 401:
            self.send_header('WWW-Authenticate', 'Basic realm="Filr"')
        self.end_headers()
        if status != 304:
            self.wfile.write(data)


def main():
    parser = argparse.ArgumentParser(description='Stand-in for the Filr server, on https://localhost:PORT/rest')
    parser.add_argument('--port', type=int, default=8443, help='port on 127.0.0.1; 0 takes a free one')
    parser.add_argument('--cert-dir', help='folder of the self-signed certificate (default: a new temp folder)')
    args = parser.parse_args()
    load(os.path.join(SEED, 'seed.json'))
    cert_dir = args.cert_dir or tempfile.mkdtemp(prefix='filr-server-')
    os.makedirs(cert_dir, exist_ok=True)
    pem, key, cer = (os.path.join(cert_dir, 'localhost' + ext) for ext in ('.pem', '.key', '.cer'))
    if not (os.path.exists(pem) and os.path.exists(key)):
        subprocess.run(['openssl', 'req', '-x509', '-newkey', 'rsa:2048', '-nodes', '-keyout', key, '-out', pem,
                        '-days', '365', '-subj', '/CN=localhost', '-addext', 'subjectAltName=DNS:localhost'],
                       check=True, capture_output=True)
    subprocess.run(['openssl', 'x509', '-in', pem, '-outform', 'der', '-out', cer], check=True)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(pem, key)
    server = http.server.ThreadingHTTPServer(('127.0.0.1', args.port), Handler)
    server.daemon_threads = True
    server.socket = context.wrap_socket(server.socket, server_side=True, do_handshake_on_connect=False)
    print('certificate: ' + cer)
    print('ready: https://localhost:%d/rest' % server.server_port, flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
