#!/usr/bin/env python3
"""Stand-in for the coin-exchange site that TopCoins reads (not the real site).

It answers as the HTTP proxy that the program's http_proxy setting names: every request
carries the absolute URL in its request line. /home/full_exchange_home.htm is the
category page, with one category's goods when the query holds category_id=N; any other
URL (the product images) gets the blank placeholder image beside this file.
The pages are written from a JSON data file, read again on each request.

Usage: python3 stubs/site.py PORT [DATA_FILE]   (DATA_FILE defaults to stubs/site.json)
"""
import html, json, os, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))
DATA = sys.argv[2] if len(sys.argv) > 2 else os.path.join(HERE, 'site.json')
PAGE = '/home/full_exchange_home.htm?category_id={0}&coin=0'


def link(category_id):
    return html.escape('http://taojinbi.taobao.com' + PAGE.format(category_id))


def page(category_id):
    with open(DATA, encoding='utf-8') as f:
        categories = json.load(f)['categories']
    nav, goods = [], []
    for cat in categories:
        nav.append('<li>\n\t<a href="%s">\n\t\t%s\n\t</a>\n</li>' % (link(cat['id']), html.escape(cat['name'])))
        for sub in cat.get('subs', []):
            nav.append('<li class="sub"><a href="%s">%s</a></li>' % (link(sub['id']), html.escape(sub['name'])))
        if str(cat['id']) == category_id:
            for g in cat.get('goods', []):
                goods.append(
                    '<li><a href="%s"><img src="%s"/><p class="title">%s</p>'
                    '<p class="modes"><span class="mode4 J_Mode">(%d淘金币)</span>'
                    '<span class="left-num">剩余<span class="red">%d</span>件</span></p>'
                    '<p class="price qz-price"><span class="favorable">运费 %s</span></p>'
                    '<p class="g_price"><span class="salescount">%s</span></p></a></li>'
                    % (html.escape(g['url']), html.escape(g['image']), html.escape(g['title']), g['coins'],
                       g['left'], html.escape(g['freight']), html.escape(g['sales'])))
    return ('<html><head><meta charset="utf-8"></head><body><div id="content">'
            '<ul class="full-subnav-list">%s</ul><ul class="full-goods-list">%s</ul>'
            '</div></body></html>' % ('\n'.join(nav), '\n'.join(goods)))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if url.path == '/home/full_exchange_home.htm':
            category_id = parse_qs(url.query).get('category_id', [''])[0]
            body, kind = page(category_id).encode('utf-8'), 'text/html; charset=utf-8'
        else:
            with open(os.path.join(HERE, 'blank.png'), 'rb') as f:
                body, kind = f.read(), 'image/png'
        self.send_response(200)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


if __name__ == '__main__':
    ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
